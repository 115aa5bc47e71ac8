using System.Windows;
using System.Windows.Controls;

namespace Imports.Controls
{
    /// <summary>
    /// A combo box that shows its PlaceHolder text while no item is selected.
    /// </summary>
    public class PlaceHolderComboBox : ComboBox
    {
        public static readonly DependencyProperty PlaceHolderProperty = DependencyProperty.Register(
            nameof(PlaceHolder), typeof(string), typeof(PlaceHolderComboBox),
            new PropertyMetadata(null, (comboBox, _) => ((PlaceHolderComboBox)comboBox)._ShowPlaceHolder()));

        public PlaceHolderComboBox()
        {
            // A read-only editable box shows Text, which holds the placeholder until an item is picked.
            IsEditable = true;
            IsReadOnly = true;
        }

        public string PlaceHolder
        {
            get => (string)GetValue(PlaceHolderProperty);
            set => SetValue(PlaceHolderProperty, value);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            _ShowPlaceHolder();
        }

        private void _ShowPlaceHolder()
        {
            if (SelectedItem is null)
            {
                Text = PlaceHolder;
            }
        }
    }
}
