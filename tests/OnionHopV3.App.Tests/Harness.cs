/*
 * Test scaffolding for the OnionHop app. TestApp registers the headless Avalonia platform for the
 * assembly. Harness starts an engine server on a free loopback port with temporary data and apps
 * folders, then opens a MainWindow on a view model that talks to that URL. Tests find and click
 * controls through helpers that first pump the dispatcher and layout, and they wait for
 * asynchronous effects with Until. The URL and folders stay fixed for the harness's life, so Open
 * and RestartEngine can act as an app restart or an engine restart.
 */
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using OnionHopEngine;
using OnionHopV3.App.Tests;
using OnionHopV3.App.ViewModels;
using OnionHopV3.Core.Services;

[assembly: AvaloniaTestApplication(typeof(TestApp))]

namespace OnionHopV3.App.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// The app's window as App builds it, on an engine stand-in served on a free 127.0.0.1 port with
/// its own data and apps folders.
/// </summary>
public sealed class Harness : IDisposable
{
    public readonly string Data = Directory.CreateTempSubdirectory("oh-data").FullName;
    public readonly string Apps = Directory.CreateTempSubdirectory("oh-apps").FullName;
    public readonly string Url;
    EngineServer _server;
    public MainWindow Window = null!;
    public MainWindowViewModel Vm = null!;

    public Harness(int tickMs = 50)
    {
        // Binding port 0 lets the OS pick a free port. The listener is stopped right away so the
        // engine can bind that same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        _server = EngineServer.Start(Url, Apps, Data, tickMs);
        Open();
    }

    /// <summary>Starts the app again on the same engine, as a restart would.</summary>
    public void Open()
    {
        // The null-conditional is needed because Window is still null on the first call from the
        // constructor.
        Window?.Close();
        Vm = new MainWindowViewModel(new EngineClient(Url));
        Window = new MainWindow { DataContext = Vm };
        Window.Show();
    }

    public void RestartEngine(bool stopOnly = false)
    {
        _server.Dispose();
        // The restarted engine reuses the same URL and folders, so whatever it wrote to the data
        // folder is still there; tickMs is not passed again.
        if (!stopOnly) _server = EngineServer.Start(Url, Apps, Data);
    }

    public T Find<T>(Func<T, bool>? match = null) where T : Control
    {
        Pump();
        // First throws if nothing matches. A null match takes the first control of type T in tree
        // order.
        return Window.GetVisualDescendants().OfType<T>().First(c => match?.Invoke(c) ?? true);
    }

    /// <summary>
    /// Matches only visible buttons whose Content is exactly the given string, so icon or templated
    /// content never matches.
    /// </summary>
    public Button Button(string text) => Find<Button>(b => b.IsEffectivelyVisible && (b.Content as string) == text);

    public T ShowRelays<T>() where T : Control
    {
        Find<TabControl>().SelectedIndex = 1;
        Pump();
        return Find<T>();
    }

    /// <summary>Clicks a control with the mouse, as a user does.</summary>
    public void Click(Control control)
    {
        Pump();
        // Aims at the control's centre in window coordinates. Value throws if the control is not
        // in the window's visual tree.
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), Window)!.Value;
        Window.MouseDown(point, MouseButton.Left);
        Window.MouseUp(point, MouseButton.Left);
        Pump();
    }

    public void Pump()
    {
        Dispatcher.UIThread.RunJobs();
        Window.UpdateLayout();
    }

    public static async Task Until(Func<bool> condition, int timeoutMs = 8000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        // Polls every 20 ms and runs dispatcher jobs between checks so UI-thread continuations
        // keep moving. It throws TimeoutException after timeoutMs, which is 8 s by default.
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    public void Dispose()
    {
        Window.Close();
        _server.Dispose();
    }
}
