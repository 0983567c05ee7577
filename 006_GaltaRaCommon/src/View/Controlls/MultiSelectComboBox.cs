/*
 * Builds, in code, an item template of check boxes bound to each item and sends their Checked and
 * Unchecked events to one handler, which keeps SelectedItems and the shown Text in step. A new
 * items source empties both.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace GaltaRa.Common.View.Controlls
{
    /// <summary>
    /// A combo box whose items are check boxes; the checked items are SelectedItems, and the
    /// closed box shows them joined by commas.
    /// </summary>
    public class MultiSelectComboBox : ComboBox
    {
        public MultiSelectComboBox()
        {
            FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
            // A Binding with no path binds the check box content to the item itself.
            checkBox.SetBinding(ContentControl.ContentProperty, new Binding());
            // Handlers added on the factory are attached to every check box the template creates.
            checkBox.AddHandler(ToggleButton.CheckedEvent, new RoutedEventHandler(this.OnItemToggled));
            checkBox.AddHandler(ToggleButton.UncheckedEvent, new RoutedEventHandler(this.OnItemToggled));
            this.ItemTemplate = new DataTemplate { VisualTree = checkBox };
            // An editable but read-only box can show a Text that no single item gives, while the
            // user cannot type into it.
            this.IsEditable = true;
            this.IsReadOnly = true;
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>
        /// A new item list starts with nothing selected.
        /// </summary>
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            this.SelectedItems.Clear();
            this.Text = "";
        }

        private void OnItemToggled(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)e.OriginalSource;
            if (checkBox.IsChecked == true)
            {
                // The check box's DataContext is the item it shows.
                this.SelectedItems.Add(checkBox.DataContext);
            }
            else
            {
                // Remove takes out the first entry equal to the item.
                this.SelectedItems.Remove(checkBox.DataContext);
            }
            // Text is rebuilt in checking order: checking "B" and then "A" shows "B, A".
            this.Text = string.Join(", ", this.SelectedItems.Select(n => n.ToString()));
        }
    }
}
