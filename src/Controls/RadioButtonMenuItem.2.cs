/*
 * A menu item that acts like a radio button: a click always checks it, and checking it unchecks
 * sibling containers under the same parent MenuItem that share its GroupName. Generated child
 * containers are of this type too, so nested submenus behave the same way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;

namespace HOPE5000.Controls
{
    public class RadioButtonMenuItem : MenuItem
    {
        static RadioButtonMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioButtonMenuItem), new FrameworkPropertyMetadata(typeof(RadioButtonMenuItem)));
        }

        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set => SetValue(GroupNameProperty, value);
        }

        protected override void OnClick()
        {
            base.OnClick();
            // Forces the checked state after base handling, so clicking an already checked item
            // leaves it checked.
            this.IsChecked = true;
        }
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadioButtonMenuItem();
        }
        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            if (ItemsControl.ItemsControlFromItemContainer(this) is MenuItem parent)
            {
                // ContainerFromIndex yields null for items without a generated container, and
                // OfType drops those, so only realised siblings are touched.
                foreach (RadioButtonMenuItem item in Enumerable.Range(0, parent.Items.Count).Select(i => parent.ItemContainerGenerator.ContainerFromIndex(i)).OfType<RadioButtonMenuItem>())
                {
                    if (item != this && item.GroupName == this.GroupName )
                    {
                        // A sibling stays checked only when its DataContext differs from the
                        // parent's and equals this item's.
                        if (item.DataContext == parent.DataContext || item.DataContext != DataContext)
                        {
                            item.IsChecked = false;
                        }
                    }
                }
            }
        }

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(RadioButtonMenuItem), new PropertyMetadata(null));
    }
}
