/*
 * Restyles the parameter grid's value column whenever a parameter's range or validity changes. A
 * PropertyChanged handler goes on each ParameterNode in the grid's source when the data context
 * finishes updating, and comes off when it begins updating or the view unloads. If the data
 * context is an observable collection, any change to it reattaches the handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Threading;
using ConfigurationEditor.Infrastructure.Adapters.ViewModels;

namespace ConfigurationEditor.Infrastructure.Details.Views
{
    public partial class DeviceParametersView : UserControl
    {
        /// <summary>
        /// Kept so the same collection instance can later be unsubscribed.
        /// </summary>
        private INotifyCollectionChanged? _observedCollection;

        public DeviceParametersView()
        {
            InitializeComponent();
        }


        protected override void OnDataContextBeginUpdate()
        {
            base.OnDataContextBeginUpdate();
            // Handlers come off here, while the old context's items are still listed.
            DetachVisibleProps();

            if (_observedCollection != null)
                _observedCollection.CollectionChanged -= Root_CollectionChanged;
            _observedCollection = null;
        }

        protected override void OnDataContextEndUpdate()
        {
            base.OnDataContextEndUpdate();
            RefreshVisibleProps();

            if (DataContext is INotifyCollectionChanged collection)
            {
                _observedCollection = collection;
                _observedCollection.CollectionChanged += Root_CollectionChanged;
            }
        }

        protected override void OnUnloaded(RoutedEventArgs e)
        {
            DetachVisibleProps();
            if (_observedCollection != null)
                _observedCollection.CollectionChanged -= Root_CollectionChanged;
            _observedCollection = null;
            base.OnUnloaded(e);
        }

        private void Root_CollectionChanged(object? s, NotifyCollectionChangedEventArgs e) => RefreshVisibleProps();

        private void DetachVisibleProps()
        {
            foreach (var n in VisibleParameters())
                n.PropertyChanged -= Node_PropertyChanged;
        }

        private void RefreshVisibleProps()
        {
            // Detaching first means a node never gains a second handler on repeated refreshes,
            // since removing a handler that is not attached does nothing.
            DetachVisibleProps();
            foreach (var n in VisibleParameters())
                n.PropertyChanged += Node_PropertyChanged;
        }


        private IEnumerable<ParameterNode> VisibleParameters(DataGridRowEventArgs? e = null)
        {
            // With row event args, only that row's node is returned.
            if (e?.Row.DataContext is ParameterNode rowNode) { yield return rowNode; yield break; }

            // ItemsSource takes precedence, and the grid's own data context is used only when it
            // is null. Non-node items are skipped.
            IEnumerable? src =
                DeviceParametersDataGrid.ItemsSource
                ?? DeviceParametersDataGrid.DataContext as IEnumerable;

            if (src == null) yield break;

            foreach (var x in src)
                if (x is ParameterNode p) yield return p;
        }

        private void Node_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(ParameterNode.IsValueValidInRange) or nameof(ParameterNode.HasRange))
            {
                // Posting moves the restyle onto the UI thread, whatever thread raised the change.
                Dispatcher.UIThread.Post(() =>
                {
                    // Clearing first makes the next assignment a real change even if the same
                    // theme instance is set again, so the cells apply it anew.
                    DeviceParametersDataGrid.Columns[0].CellTheme = null;
                    DeviceParametersDataGrid.Columns[0].CellTheme = Resources["ValueNoValidationCellTheme"] as ControlTheme;
                });
            }
        }
    }
}
