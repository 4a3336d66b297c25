// Stand-in for the hosting editor shell (not this project's code): starts the desktop app.
using Avalonia;

namespace EditorShell;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
        => AppBuilder.Configure<ShellApp>().UsePlatformDetect().StartWithClassicDesktopLifetime(args);
}
