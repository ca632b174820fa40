// Stand-in for the MineDor USB speaker: serves a Speaker over TCP on the address it is given
// (127.0.0.1). One text line a request, one line a reply; report bytes travel as hex.
//   host side (the HidLibrary stand-in):
//     INFO                  -> DEVICE <generation> <vid> <pid> <input len> <output len> <feature len> | NONE
//     WRITE <gen> <hex>     -> OK | ERR <why>      an output report (report ID first)
//     INPUT <gen>           -> <hex> | ERR <why>   the input (state) report
//     SETFEATURE <gen> <hex> -> OK | ERR <why>;  GETFEATURE <gen> <hex> -> <hex> | ERR <why>
//   device side (a user at the speaker):
//     PLUG | UNPLUG | SLEEP | SET <offset or field> <value> | SHOW
using System.Net;
using System.Net.Sockets;

namespace MineDorSpeaker;

public sealed class SpeakerServer : IDisposable
{
    readonly TcpListener _listener;

    SpeakerServer(Speaker speaker, IPEndPoint endPoint)
    {
        Speaker = speaker;
        _listener = new TcpListener(endPoint);
        _listener.Start();
        _ = Task.Run(AcceptAsync); // off any caller's synchronisation context
    }

    public Speaker Speaker { get; }
    public IPEndPoint EndPoint => (IPEndPoint)_listener.LocalEndpoint;

    /// <summary>Serves the speaker on an address such as 127.0.0.1:47070 (port 0 picks a free one).</summary>
    public static SpeakerServer Start(Speaker speaker, string address) => new(speaker, IPEndPoint.Parse(address));

    async Task AcceptAsync()
    {
        try
        {
            while (true) _ = ServeAsync(await _listener.AcceptTcpClientAsync());
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    async Task ServeAsync(TcpClient client)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                using var reader = new StreamReader(stream);
                await using var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
                while (await reader.ReadLineAsync() is { } line)
                    await writer.WriteLineAsync(Handle(line));
            }
            catch (IOException) { }
        }
    }

    public string Handle(string line)
    {
        var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "ERR empty";
        var s = Speaker;
        try
        {
            switch (parts[0].ToUpperInvariant())
            {
                case "INFO":
                    return s.Plugged
                        ? $"DEVICE {s.Generation} {Speaker.VendorId:X4} {Speaker.ProductId:X4} {Speaker.InputLength} {Speaker.OutputLength} {Speaker.FeatureLength}"
                        : "NONE";
                case "PLUG": s.Plug(true); return "OK";
                case "UNPLUG": s.Plug(false); return "OK";
                case "SLEEP": s.Sleep(); return "OK";
                case "SHOW": return Convert.ToHexString(s.State);
                case "SET":
                    int offset = Speaker.Fields.TryGetValue(parts[1].ToLowerInvariant(), out var named) ? named : int.Parse(parts[1]);
                    s.Set(offset, byte.Parse(parts[2]));
                    return "OK";
            }
            // Host requests go to the handle of one plug-in only.
            if (!s.Plugged || int.Parse(parts[1]) != s.Generation) return "ERR not connected";
            return parts[0].ToUpperInvariant() switch
            {
                "WRITE" => s.Write(Convert.FromHexString(parts[2])) is { } why ? $"ERR {why}" : "OK",
                "INPUT" => Convert.ToHexString(s.ReadInput()),
                "SETFEATURE" => Do(() => s.SetFeature(Convert.FromHexString(parts[2]))),
                "GETFEATURE" => Convert.ToHexString(s.GetFeature(Convert.FromHexString(parts[2]))),
                _ => "ERR unknown request"
            };
        }
        catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException or OverflowException)
        {
            return $"ERR {ex.Message}";
        }
    }

    static string Do(Action action)
    {
        action();
        return "OK";
    }

    public void Dispose() => _listener.Stop();
}
