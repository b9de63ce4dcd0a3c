/*
 * Bindable named category with an on/off flag, and Enabled defaults to true. The two-argument
 * constructor writes the fields directly, so construction raises no PropertyChanged; later changes
 * through the properties do.
 */
using Prism.Mvvm;

namespace Infosight.Models
{
    public class ArrayFamily : BindableBase
    {
        private string _name;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private bool _enabled = true;
        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public ArrayFamily()
        {
        }

        public ArrayFamily(string CategoryName, bool CategoryEnabled)
        {
            _name = CategoryName;
            _enabled = CategoryEnabled;
        }
    }
}
