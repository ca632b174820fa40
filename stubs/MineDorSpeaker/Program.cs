// Stand-in for the MineDor USB speaker (a device not in this repo): serves it until killed.
// Usage: MineDorSpeaker <address, e.g. 127.0.0.1:47070> [unplugged]
// Lines typed on its console (or sent to the address) act on the speaker: PLUG, UNPLUG, SLEEP,
// SET <offset or field> <value> (fields: see Speaker.Fields), SHOW.
namespace MineDorSpeaker;

public static class Program
{
    public static void Main(string[] args)
    {
        var address = args.Length > 0 ? args[0] : throw new ArgumentException("Usage: MineDorSpeaker <address, e.g. 127.0.0.1:47070> [unplugged]");
        var speaker = new Speaker(plugged: !args.Contains("unplugged"));
        speaker.Log += message => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {message}");
        using var server = SpeakerServer.Start(speaker, address);
        Console.WriteLine($"speaker stand-in on {server.EndPoint} ({(speaker.Plugged ? "plugged in" : "unplugged")})");
        while (Console.ReadLine() is { } line)
            if (line.Trim().Length > 0) Console.WriteLine(server.Handle(line));
        Thread.Sleep(Timeout.Infinite);
    }
}
