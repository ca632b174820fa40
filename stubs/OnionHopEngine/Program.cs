// Stand-in for the onion-routing engine (a host program not in this repo): serves EngineServer's
// JSON API until killed. Usage: OnionHopEngine <prefix, e.g. http://127.0.0.1:9151/> [apps folder]
namespace OnionHopEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : throw new ArgumentException("Usage: OnionHopEngine <http prefix> [apps folder]");
        var apps = args.Length > 1 ? args[1] : "/usr/share/applications";
        var data = Path.Combine(Path.GetTempPath(), "onionhop-engine");
        using var server = EngineServer.Start(prefix, apps, data);
        Console.WriteLine($"engine stand-in on {prefix}, apps from {apps}, data in {data}");
        Thread.Sleep(Timeout.Infinite);
    }
}
