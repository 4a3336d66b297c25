// Stand-in for the hosting editor shell (not this project's code).
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using EditorModule.MessageSystem;

namespace EditorShell;

public partial class MainWindow : Window
{
    public MainWindow() => InitializeComponent();

    private ShellViewModel Shell => (ShellViewModel)DataContext!;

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
        if (sender is Control { DataContext: TabDocument document })
        {
            Shell.CloseDocument(document);
        }
    }

    private void Devices_DoubleTapped(object? sender, TappedEventArgs e) => Shell.OpenParametersCommand.Execute(null);

    private async void OpenFromFile_Click(object? sender, RoutedEventArgs e)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            FileTypeFilter = [new FilePickerFileType("*.prg") { Patterns = ["*.prg"] }]
        });
        if (files.FirstOrDefault()?.TryGetLocalPath() is { } path)
        {
            await Shell.OpenFromFile(path);
        }
    }
}
