/*
 * A menu entry model for data binding, with nested items in SubItems. Only IsChecked raises change
 * notifications. The other properties are plain auto-properties, so changing them after binding
 * does not refresh the UI.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Prism.Mvvm;

namespace VallaNo.Modules.Nimble.Menus.Models
{
    public class MenuItem : BindableBase
    {
        /// <summary>
        /// Backing field for IsChecked, stored through SetProperty so that change notification
        /// fires.
        /// </summary>
        private bool _isChecked;

        public MenuItem()
        {
            // SubItems starts empty so nested items can be added without a null check.
            SubItems = new ObservableCollection<MenuItem>();
        }

        public string Text { get; set; }
        public string Description { get; set; }

        public Uri IconUrl { get; set; }

        public bool IsSeparator { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public ObservableCollection<MenuItem> SubItems { get; set; }
        
        public bool IsHeader { get; set; }
        public bool IsCheckable { get; set; }
        public string RadioGroup { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            // SetProperty raises PropertyChanged only when the new value differs from the old one.
            set { SetProperty(ref _isChecked, value); }
        }
    }
}
