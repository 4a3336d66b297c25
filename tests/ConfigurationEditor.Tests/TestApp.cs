using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(ConfigurationEditor.Tests.TestApp))]
// The module posts to Dispatcher.UIThread from plain tests too; run in parallel, one of them could
// create that dispatcher while the headless session resets it, and a headless test then failed.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfigurationEditor.Tests;

/// <summary>The editor's theme and a desktop lifetime, whose main window a test sets when the module needs one.</summary>
public class TestApp : Avalonia.Application
{
    public override void Initialize()
    {
        Styles.Add(new FluentTheme());
        Styles.Add(new StyleInclude(new Uri("avares://ConfigurationEditor.Tests")) { Source = new Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml") });
    }

    public override void RegisterServices()
    {
        ApplicationLifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        base.RegisterServices();
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<TestApp>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
