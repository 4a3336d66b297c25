/*
 * Code-behind for a Canvas icon; everything it draws is declared in markup that
 * InitializeComponent loads on construction.
 */
using Avalonia.Controls;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons
{
    /// <summary>
    /// Пустая заглушка иконки 20×20.
    /// </summary>
    public partial class ReadValuesDisabledIcon : Canvas
    {
        public ReadValuesDisabledIcon()
        {
            InitializeComponent();
        }
    }
}
