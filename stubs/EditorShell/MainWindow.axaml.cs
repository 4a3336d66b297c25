// Stand-in for the hosting editor shell (not this project's code).
using Avalonia.Controls;
using Avalonia.Interactivity;
using EditorModule.MessageSystem;

namespace EditorShell;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is ShellViewModel shell)
        {
            DataTemplates.AddRange(shell.Module.ViewTemplates);
        }
    }

    private void CloseTab_Click(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: TabDocument document } && DataContext is ShellViewModel shell)
        {
            shell.CloseDocument(document);
        }
    }
}
