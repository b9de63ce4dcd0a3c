/*
 * A bindable menu entry that can nest, act as a separator or header, and act as a radio button
 * when RadioGroup is set. Only Parent, IsChecked and IsEnabled raise change notifications, so a
 * bound view will not see later changes to the other properties. Radio behavior goes through
 * Parent: checking one item clears each sibling in that collection that has the same RadioGroup.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Prism.Mvvm;

namespace VallaNo.Infrastructure
{
    public class MenuItem : BindableBase
    {
        public MenuItem()
        {
            SubItems = new MenuItemsCollection(this);
        }

        public string Text { get; set; }

        public string Description { get; set; }

        public System.Uri IconUrl { get; set; }

        public bool IsSeparator { get; set; }

        public bool IsHeader { get; set; }

        public bool IsCheckable { get; set; }

        public string RadioGroup { get; set; }

        public string AlertText { get; set; }

        public object Tag { get; set; }

        private MenuItemsCollection _parent;
        public MenuItemsCollection Parent
        {
            get { return this._parent; }
            set { SetProperty(ref this._parent, value); }
        }

        private bool _isChecked = false;
        public bool IsChecked
        {
            get { return this._isChecked; }
            set
            {
                SetProperty(ref this._isChecked, value);

                // In a radio group, a checked value clears the siblings. Assigning false re-enters
                // this setter with true, so a grouped item stays checked until another item in its
                // group is checked.
                if (!string.IsNullOrEmpty(this.RadioGroup))
                {
                    if (this.IsChecked)
                    {
                        this.UncheckOtherItemsInGroup();
                    }
                    else
                    {
                        this.IsChecked = true;
                    }
                }
            }
        }

        private bool isEnabled = true;
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref this.isEnabled, value); }
        }

        private void UncheckOtherItemsInGroup()
        {
            if (this.Parent != null)
            {
                foreach (MenuItem item in Parent.Where(item => item.RadioGroup == this.RadioGroup))
                {
                    if (item != this)
                    {
                        // The field is written directly instead of through IsChecked, because that
                        // setter would force a grouped sibling back to true and recurse into this
                        // loop. The change event is raised by hand instead.
                        item._isChecked = false;
                        item.RaisePropertyChanged("IsChecked");
                    }
                }
            }
        }

        public MenuItemsCollection SubItems { get; set; }

        //
        // Summary:
        //     Gets the command to invoke when this button is pressed.
        public ICommand Command { get; set; }

        public object CommandParameter { get; set; }
    }
}
