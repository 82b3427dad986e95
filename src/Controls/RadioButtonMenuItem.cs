/*
 * A menu item that behaves as a radio button. A click always leaves it checked. Once checked, it
 * unchecks the other RadioButtonMenuItem siblings under the same parent MenuItem that share its
 * GroupName, finding them among the parent's items or their generated containers.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HOPE5000.Controls
{
    public class RadioButtonMenuItem : MenuItem
    {
        public static readonly DependencyProperty GroupNameProperty =
          DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButtonMenuItem), new PropertyMetadata(null));

        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        static RadioButtonMenuItem()
        {
            // This makes WPF look up a theme style keyed by RadioButtonMenuItem instead of
            // MenuItem's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioButtonMenuItem), new FrameworkPropertyMetadata(typeof(RadioButtonMenuItem)));
        }

        protected override void OnClick()
        {
            base.OnClick();
            // This is set after the base handling, so even if base toggled a checkable item off,
            // the click ends with it checked.
            this.IsChecked = true;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Bound children get RadioButtonMenuItem containers, so ContainerFromItem in OnChecked
            // can find them as siblings.
            return new RadioButtonMenuItem();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            // Only items whose parent is a MenuItem are grouped; items placed directly in
            // a Menu are not.
            MenuItem parent = (this.Parent as MenuItem) ?? (ItemsControl.ItemsControlFromItemContainer(this) as MenuItem);
            if (parent != null)
            {
                foreach (RadioButtonMenuItem item in parent.Items.Cast<object>()
                    .Select(i => (i as RadioButtonMenuItem) ?? (parent.ItemContainerGenerator.ContainerFromItem(i) as RadioButtonMenuItem))
                    .Where(i => i != null))
                {
                    if ((item != this) && (item.GroupName == this.GroupName))
                    {
                        // A sibling stays checked only when its DataContext equals this item's and
                        // differs from the parent's. For example, bound items holding data objects
                        // A and B differ, so checking A unchecks B.
                        if ((item.DataContext == parent.DataContext) || (item.DataContext != this.DataContext))
                        {
                            item.IsChecked = false;
                        }
                    }
                }
            }
        }
    }
}
