/*
 * Controls and watches the volume and mute state of one audio output chosen by name. On Windows it
 * uses the CoreAudio volume control of the first active render endpoint whose friendly name
 * contains that name, ignoring case. On other systems it uses the endpoint from
 * MineDor.Desktop.AudioEndpoint.Find. Each public operation first retries initialization if no
 * endpoint was found, so a device that appears later can still be picked up.
 */
using NAudio.CoreAudioApi;

// NAudio.CoreAudioApi properly process the windows audio api .

namespace MineDor.Services;

public class VolumeService : IDisposable
{
    private MMDevice? _device;
    private AudioEndpointVolume? _endpointVolume;
    private bool? _lastMuteState = null;
    private readonly string _deviceName;

    public event Action<int> VolumeChanged;
    public event Action<bool> MuteChanged;

    /// <summary>
    /// Level and Mute rely on this check, because they dereference _endpointVolume whenever
    /// _standIn is null.
    /// </summary>
    public bool IsInitialized => _endpointVolume != null || _standIn != null;

    // Off Windows the named device is the stand-in endpoint (stubs/MineDorDesktop).
    private MineDor.Desktop.AudioEndpoint? _standIn;

    // The endpoint's volume (0..1) and mute: CoreAudio's on Windows, the stand-in's elsewhere.
    private float Level
    {
        get => _standIn?.MasterVolumeLevelScalar ?? _endpointVolume!.MasterVolumeLevelScalar;
        set { if (_standIn != null) _standIn.MasterVolumeLevelScalar = value; else _endpointVolume!.MasterVolumeLevelScalar = value; }
    }

    private bool Mute
    {
        get => _standIn?.Mute ?? _endpointVolume!.Mute;
        set { if (_standIn != null) _standIn.Mute = value; else _endpointVolume!.Mute = value; }
    }

    /// <summary>
    /// This is created only on Windows, and its being null is what sends TryInitializeDevice down
    /// the non-Windows path.
    /// </summary>
    private readonly MMDeviceEnumerator? _deviceEnumerator = OperatingSystem.IsWindows() ? new() : null;

    public VolumeService(string deviceName)
    {
        _deviceName = deviceName;
        TryInitializeDevice();
    }

    private void TryInitializeDevice()
    {
        if (_deviceEnumerator == null) // CoreAudio is Windows-only.
        {
            _standIn = MineDor.Desktop.AudioEndpoint.Find(_deviceName);
            // The reported level and mute are wrapped in the same notification data CoreAudio
            // sends, so OnVolumeNotification serves both paths.
            _standIn.OnVolumeNotification += (level, muted) => OnVolumeNotification(new AudioVolumeNotificationData(Guid.Empty, muted, level, [level], Guid.Empty));
            return;
        }
        try
        {
            _device = _deviceEnumerator
                .EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)
                .FirstOrDefault(d => d.FriendlyName.Contains(_deviceName, StringComparison.OrdinalIgnoreCase));


            if (_device == null)
            {
                Console.WriteLine($"No audio device found matching '{_deviceName}'. Available devices:");
                foreach (var d in _deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                    Console.WriteLine($"- {d.FriendlyName}");
                // The service stays uninitialized without throwing, and the next public call tries
                // again.
                return;
            }

            _endpointVolume = _device.AudioEndpointVolume;
            _endpointVolume.OnVolumeNotification += OnVolumeNotification;

            Console.WriteLine($"VolumeService initialized for '{_device.FriendlyName}'");
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[VolumeService] Initialization error: {ex}");
        }
    }

    public void EnsureInitialized()
    {
        if (!IsInitialized)
            TryInitializeDevice();
    }

    private void OnVolumeNotification(AudioVolumeNotificationData data)
    {
        // The 0..1 scalar becomes a whole percent by truncation, so 0.456 gives 45.
        int volume = (int)(data.MasterVolume * 100);
        VolumeChanged?.Invoke(volume);

        // Volume events fire on every notification, but mute events fire only when the state
        // differs from the last one seen. The first notification always raises one, because
        // _lastMuteState starts as null.
        if (_lastMuteState != data.Muted)
        {
            _lastMuteState = data.Muted;
            MuteChanged?.Invoke(data.Muted);
        }
    }

    public void SetDeviceVolume(float volumePercent)
    {
        EnsureInitialized();
        if (!IsInitialized) return;

        // Out-of-range percentages are clamped, so 150 sets full volume and -5 sets silence.
        volumePercent = Math.Clamp(volumePercent, 0, 100);
        Level = volumePercent / 100f;
    }

    public int GetCurrentVolume()
    {
        EnsureInitialized();
        // A return value of -1 means that no endpoint was found.
        return !IsInitialized ? -1 : (int)(Level * 100);
    }

    public bool GetIsMuted()
    {
        EnsureInitialized();
        return IsInitialized && Mute;
    }

    public void IncreaseDeviceVolume(float amountPercent)
    {
        EnsureInitialized();
        if (!IsInitialized) return;

        float current = Level;
        // The step is in percentage points and the result is clamped to 0..1, so +10 at 95% lands
        // at 100%.
        float next = Math.Clamp(current + (amountPercent / 100f), 0f, 1f);
        Level = next;
    }

    public void DecreaseDeviceVolume(float amountPercent)
    {
        IncreaseDeviceVolume(-amountPercent);
    }

    public void ToggleMute()
    {
        EnsureInitialized();
        if (!IsInitialized) return;

        Mute = !Mute;
    }

    public void Dispose()
    {
        if (_endpointVolume != null)
            _endpointVolume.OnVolumeNotification -= OnVolumeNotification;

        _deviceEnumerator?.Dispose();
    }
}
