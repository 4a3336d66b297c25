/*
 * Avalonia confirmation window whose title and message properties forward to text blocks in its
 * markup; its handlers close it with true to confirm or false to cancel.
 */
#nullable enable
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ConfigurationEditor.Infrastructure.Details.Views.Dialogs;

public partial class ConfirmationDialog : Window
{
    public string? TitleText
    {
        get => titleTextBlock.Text;
        set => titleTextBlock.Text = value;
    }
    
    public string? MessageText
    {
        get => messageTextBlock.Text;
        set => messageTextBlock.Text = value;
    }

    public ConfirmationDialog()
    {
        // This must run before TitleText or MessageText is used, because it creates the text
        // blocks they read and write.
        InitializeComponent();
    }

    void OnConfirm(object? sender, RoutedEventArgs e) => Close(true);
    void OnCancel(object? sender, RoutedEventArgs e) => Close(false);
}
