/*
 * Maps a device's connection state to a brush that the XAML path binds as its fill. Setting
 * ConnectionState, in code or by binding, triggers the class handler registered in the static
 * constructor. That handler calls UpdateColor, which writes IconColor. The instance constructor
 * also calls UpdateColor once, so the starting state gets a brush before any change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using ConfigurationEditor.Application.Domain;
using System.Diagnostics.CodeAnalysis;

namespace ConfigurationEditor.Infrastructure.Details.Views.Icons
{
    public partial class DeviceConnectionIcon : Canvas
    {
        /// <summary>
        /// These brushes are static, so every icon instance shares the same brush objects.
        /// </summary>
        public static readonly IBrush ConnectedBrush = new SolidColorBrush(Color.Parse("#78CF76"));
        public static readonly IBrush ConnectionInProgressBrush = new SolidColorBrush(Color.Parse("#5684DD"));
        public static readonly IBrush ErrorBrush = new SolidColorBrush(Color.Parse("#EE5580"));
        public static readonly IBrush RebootingBrush = new SolidColorBrush(Color.Parse("#E7C144"));
        public static readonly IBrush DefaultBrush = new SolidColorBrush(Color.Parse("#303646"));

        /// <summary>
        /// Registered without a default, so a new icon starts at the enum's default value.
        /// </summary>
        public static readonly StyledProperty<DeviceConnectionState> ConnectionStateProperty =
            AvaloniaProperty.Register<DeviceConnectionIcon, DeviceConnectionState>(nameof(ConnectionState));

        public static readonly StyledProperty<IBrush> IconColorProperty =
            AvaloniaProperty.Register<DeviceConnectionIcon, IBrush>(nameof(IconColor));

        public DeviceConnectionState ConnectionState
        {
            get => GetValue(ConnectionStateProperty);
            set => SetValue(ConnectionStateProperty, value);
        }

        static DeviceConnectionIcon()
        {
            // Runs for every instance on each change and recomputes from the current value, so the
            // change arguments are not needed.
            ConnectionStateProperty.Changed.AddClassHandler<DeviceConnectionIcon>((icon, _) => icon.UpdateColor());
        }

        public DeviceConnectionIcon()
        {
            InitializeComponent();
            // A property at its default raises no change, so without this call IconColor would
            // stay null and the path would have no fill until the first change.
            UpdateColor();
        }

        private void UpdateColor()
        {
            // Any state not matched, including idle, falls through to DefaultBrush. For example,
            // Rebooting maps to RebootingBrush.
            IconColor = ConnectionState switch
            {
                DeviceConnectionState.Connected => ConnectedBrush,
                DeviceConnectionState.SearchingForDevice => ConnectionInProgressBrush,
                DeviceConnectionState.Error => ErrorBrush,
                DeviceConnectionState.Rebooting => RebootingBrush,
                _ => DefaultBrush,
            };
        }

        public IBrush IconColor
        {
            get => GetValue(IconColorProperty);
            private set => SetValue(IconColorProperty, value);
        }
    }
}
