/*
 * Tracks whether the Prism view model is active and raises IsActiveChanged each time IsActive is
 * assigned. Its DataRepository is created once, in the constructor.
 */
using VallaNo.StoreServ.IO;
using VallaNo.StoreServ.Data;
using System;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using VallaNo.Infrastructure;
using Prism.Regions;
using Prism.Commands;

namespace VallaNo.Modules.Merlin.ViewModels
{
    public class WelcomeViewModel : ViewModelBase, Prism.IActiveAware, VallaNo.Windows.Data.IViewModel
    {
        private readonly DataRepository _repository;

        /// <summary>
        /// The empty delegate means the event is never null, so the setter can raise it without a
        /// null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };

        public WelcomeViewModel()
        {
            _repository = new DataRepository();
        }

        private bool _isActive;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                SetProperty(ref _isActive, value);
                // The event is raised on every assignment, even when SetProperty finds the value
                // unchanged, because its return value is ignored.
                this.IsActiveChanged(this, EventArgs.Empty);
            }
        }

    }
}
