using System.Net;
using System.Net.NetworkInformation;
using AgentModel.Contract;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using ConfigurationEditor.Application.Controllers;
using ConfigurationEditor.DeviceCommunication.DhcpServer;
using ConfigurationEditor.Infrastructure;
using DeviceSimulator;
using EditorModule.MessageSystem;

namespace ConfigurationEditor.Tests;

/// <summary>Records what the module sends to one of the host's agents.</summary>
public class Recorder<T> : IAgent<T>
{
    public List<T> Items { get; } = [];

    public Task Send(T message)
    {
        lock (Items) Items.Add(message);
        return Task.CompletedTask;
    }
}

public class ErrorRecorder : Recorder<Exception>, IErrorChannel;

public sealed class Resolved<T>(T value)
{
    public T Value => value;
}

/// <summary>Hands everything on to the host's DHCP server and keeps the last config the module set.</summary>
public sealed class RecordingDhcpServer(IDhcpServer inner) : IDhcpServer
{
    public DhcpServerConfig? LastConfig { get; private set; }

    public event EventHandler<IPAddress> IpAcknowledged
    {
        add => inner.IpAcknowledged += value;
        remove => inner.IpAcknowledged -= value;
    }

    public bool IsStarted => inner.IsStarted;

    public IEnumerable<NetworkInterface> GetAvailableNetworkInterfaces() => inner.GetAvailableNetworkInterfaces();

    public void Start() => inner.Start();

    public void Stop() => inner.Stop();

    public DhcpServerProperties? SetConfig(DhcpServerConfig config) => inner.SetConfig(LastConfig = config);
}

/// <summary>The module started as the editor starts it, with recording host agents.</summary>
public sealed class Host : IDisposable
{
    public ErrorRecorder Errors { get; } = new();

    public Recorder<object> Bus { get; } = new();

    public Host()
    {
        Devices = new SimulatedDevices(Path.Combine(AppContext.BaseDirectory, "simulated-devices.json"));
        Dhcp = new SimulatedDhcpServer(Devices);
        DhcpConfigs = new RecordingDhcpServer(Dhcp);
        Module = new ConfigurationEditorModule(Errors, Errors, new Recorder<LogMessage>(), Bus, Devices, DhcpConfigs);
    }

    public SimulatedDevices Devices { get; }

    public SimulatedDhcpServer Dhcp { get; }

    public RecordingDhcpServer DhcpConfigs { get; }

    public ConfigurationEditorModule Module { get; }

    /// <summary>The module's own controller, as its container holds it.</summary>
    public DeviceController Controller => Module.Create<Resolved<DeviceController>>().Value;

    public static string CatalogueFile(string category, string device, string version)
        => Path.Combine(AppContext.BaseDirectory, "Devices", category, device, version, "parameters.prg");

    /// <summary>Waits until the condition holds, running the UI thread's jobs when called on it.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 750 && !condition(); i++)
        {
            if (Dispatcher.UIThread.CheckAccess())
                Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }

        Assert.True(condition());
    }

    /// <summary>Shows a tab in a window, with the module's views, as the editor shows it.</summary>
    public Window ShowInWindow(object presenter)
    {
        var window = new Window { Width = 1400, Height = 2000, Content = presenter };
        window.DataTemplates.AddRange(Module.ViewTemplates);
        window.Show();
        return window;
    }

    /// <summary>Rests the pointer on the control past its tooltip delay and tells whether its tip opened.</summary>
    public static async Task<bool> TipOpensOnHover(Window window, Control control)
    {
        window.MouseMove(new Point(1, 1));
        window.MouseMove(control.TranslatePoint(new Point(5, 5), window)!.Value);
        await Task.Delay(400);
        Dispatcher.UIThread.RunJobs();
        return ToolTip.GetIsOpen(control);
    }

    public void Dispose() => Module.Dispose();
}
