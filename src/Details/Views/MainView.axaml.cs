/*
 * Code-behind for the main screen, whose markup shows whichever step view model
 * the presenter's Context (its MainViewModel) holds as ActiveLeftViewModel, through a matching data template.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;

namespace ConfigurationEditor.Infrastructure.Details.Views;

public partial class MainView : UserControl
{
    /// <summary>
    /// Registers the code-page provider for the whole process before any markup loads.
    /// </summary>
    public MainView()
    {
        // CodePagesEncodingProvider を登録（Shift_JIS対応）
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        InitializeComponent();
    }
}
