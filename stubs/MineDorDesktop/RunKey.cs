// Stand-in for the Windows sign-in list (HKCU\Software\Microsoft\Windows\CurrentVersion\Run): each
// value is kept as an XDG autostart entry, $XDG_CONFIG_HOME/autostart/<name>.desktop, which a Linux
// desktop starts at sign-in.
namespace MineDor.Desktop;

public static class RunKey
{
    private static string EntryPath(string name) => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "autostart", name + ".desktop");

    public static void SetValue(string name, string command) => DesktopEntry.Write(EntryPath(name), name, command);

    public static void DeleteValue(string name) => File.Delete(EntryPath(name));

    /// <summary>The command started at sign-in, or null.</summary>
    public static string? GetValue(string name) => DesktopEntry.ReadExec(EntryPath(name));
}

/// <summary>Stand-in for a shell link (WScript.Shell's .lnk): a desktop entry file that starts the target.</summary>
public static class DesktopEntry
{
    public static void Write(string path, string name, string exec)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, $"[Desktop Entry]\nType=Application\nName={name}\nExec={exec}\nTerminal=false\n");
    }

    public static string? ReadExec(string path) => File.Exists(path)
        ? File.ReadLines(path).FirstOrDefault(l => l.StartsWith("Exec="))?["Exec=".Length..]
        : null;
}
