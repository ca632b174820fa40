// Stand-in for a Windows audio output endpoint (CoreAudio, reached through NAudio): it holds one named
// device's master volume (0..1) and mute for this process, and reports every change as CoreAudio does.
using System.Collections.Concurrent;

namespace MineDor.Desktop;

public sealed class AudioEndpoint
{
    private static readonly ConcurrentDictionary<string, AudioEndpoint> Endpoints = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The output device of that name.</summary>
    public static AudioEndpoint Find(string friendlyName) => Endpoints.GetOrAdd(friendlyName, n => new AudioEndpoint(n));

    private AudioEndpoint(string friendlyName) => FriendlyName = friendlyName;

    public string FriendlyName { get; }

    private float _level = 0.5f;
    private bool _mute;

    /// <summary>Raised with the new volume and mute after each change.</summary>
    public event Action<float, bool>? OnVolumeNotification;

    public float MasterVolumeLevelScalar
    {
        get => _level;
        set { _level = Math.Clamp(value, 0f, 1f); OnVolumeNotification?.Invoke(_level, _mute); }
    }

    public bool Mute
    {
        get => _mute;
        set { _mute = value; OnVolumeNotification?.Invoke(_level, _mute); }
    }
}
