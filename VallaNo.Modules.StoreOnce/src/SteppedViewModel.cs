/*
 * Adds step navigation to wizard-like view models. StepIndex is clamped to the range set by
 * StepCount, and Next and Back commands have their can-execute state refreshed whenever the index
 * changes. Next advances only after ValidateStep accepts the current step and navigation is still
 * enabled, so a subclass can block a move in two ways. Subclasses should set StepCount before
 * StepIndex, because the index setter clamps against StepCount - 1. The constructors only store
 * injected services, and all but the last chain to the parameterless one, which builds the two
 * commands.
 */
using System;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;

using VallaNo;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    /// <summary>Common base view-model class of views that support stepping.</summary>
    public class SteppedViewModel : InteractionViewModel
    {
        #region ctor.
        public SteppedViewModel()
        {
            // CanMoveNext and CanMoveBack are the commands' can-execute predicates. The commands
            // re-query them only when OnStepIndexChanged raises CanExecuteChanged, so a change to
            // StepCount or NavigationDisabled alone does not refresh them here.
            this.NextCommand = new DelegateCommand(this.OnExecuteNext, this.CanMoveNext);
            this.BackCommand = new DelegateCommand(this.OnExecuteBack, this.CanMoveBack);
        }
        /// <summary>
        /// These overloads chain to this() for the commands and then only assign services, so the
        /// base class is built with its parameterless constructor.
        /// </summary>
        protected SteppedViewModel(IEventAggregator eventAggregator)
            : this()
        {
            this.EventAggregator = eventAggregator;
        }
        protected SteppedViewModel(IEventAggregator eventAggregator, ILoggerFacade logger)
            : this()
        {
            this.EventAggregator = eventAggregator;
            this.Logger = logger;
        }
        protected SteppedViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator)
            : this()
        {
            this.Container = unityContainer;
            this.EventAggregator = eventAggregator;
        }
        protected SteppedViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator, ILoggerFacade logger)
            : this()
        {
            this.Container = unityContainer;
            this.EventAggregator = eventAggregator;
            this.Logger = logger;
        }
        protected SteppedViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator)
            : this()
        {
            this.Container = unityContainer;
            this.RegionManager = regionManager;
            this.EventAggregator = eventAggregator;
        }
        protected SteppedViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger)
            : this()
        {
            this.Container = unityContainer;
            this.RegionManager = regionManager;
            this.EventAggregator = eventAggregator;
            this.Logger = logger;
        }
        protected SteppedViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService)
            : this()
        {
            this.Container = unityContainer;
            this.RegionManager = regionManager;
            this.EventAggregator = eventAggregator;
            this.Logger = logger;
            this.DialogService = dialogService;
        }
        /// <summary>
        /// Only this overload passes the services to the base constructor. It does not chain to
        /// this(), so it creates NextCommand and BackCommand itself.
        /// </summary>
        protected SteppedViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageboxService)
           : base(unityContainer, regionManager, eventAggregator, logger, dialogService, messageboxService)
        {
            this.Container = unityContainer;
            this.RegionManager = regionManager;
            this.EventAggregator = eventAggregator;
            this.Logger = logger;
            this.DialogService = dialogService;
            this.MessageBoxService = messageboxService;
            this.NextCommand = new DelegateCommand(this.OnExecuteNext, this.CanMoveNext);
            this.BackCommand = new DelegateCommand(this.OnExecuteBack, this.CanMoveBack);
        }
        #endregion

        #region Public properties

        /// <summary>0-based current step index.</summary>
        public int StepIndex
        {
            get { return _StepIndex; }
            set
            {
                // Clamps to [0, StepCount - 1]. With StepCount 5, setting 7 gives 4 and setting -2
                // gives 0. With StepCount 0, Min yields at most -1 and Max lifts it to 0, so every
                // value becomes 0.
                int stepIndex = Math.Max(0, Math.Min(this.StepCount - 1, value));
                // The no-op case is skipped, so OnStepIndexChanged and its command refreshes run
                // only on a real change.
                if (stepIndex != _StepIndex)
                {
                    this.SetProperty(ref _StepIndex, stepIndex, this.OnStepIndexChanged, "StepIndex");
                }
            }
        }
        /// <summary>
        /// -1 means no step has been chosen yet, so the first assignment always counts as a change,
        /// even when it clamps to 0.
        /// </summary>
        private int _StepIndex = -1;
        /// <summary>Total number of steps.</summary>
        public int StepCount
        {
            get { return _StepCount; }
            set
            {
                // Setting StepCount does not re-clamp the current StepIndex; OnStepCountChanged is
                // the hook where a subclass can react.
                this.SetProperty(ref _StepCount, value, this.OnStepCountChanged, "StepCount");
            }
        }
        private int _StepCount = 0;

        /// <summary>Command that is executed to move the the next step by user action.</summary>
        public DelegateCommand NextCommand { get; private set; }
        /// <summary>Command that is executed to move the the previous step by user action.</summary>
        public DelegateCommand BackCommand { get; private set; }

        #endregion

        #region Protected properties

        /// <summary>Indicates if navigation of steps should be disabled.</summary>
        protected bool NavigationDisabled
        {
            get { return _NavigationDisabled; }
            // When true, both CanMove checks fail and OnExecuteNext stops after validation. Bound
            // buttons only notice this at the next step change.
            set { this.SetProperty(ref _NavigationDisabled, value, "NavigationDisabled"); }
        }
        private bool _NavigationDisabled = false;

        #endregion

        #region Protected methods

        protected virtual bool CanMoveNext()
        {
            // Example: with StepCount 3, Next is allowed at indices 0 and 1. The initial -1 also
            // passes, so the first Next calls ValidateStep(-1) and then moves to step 0.
            return (this.StepIndex < (this.StepCount - 1)) && (this.StepCount > 0) && !this.NavigationDisabled;
        }
        protected virtual void OnExecuteNext()
        {
            // Rechecked here so that a direct call behaves like executing the command.
            if (this.CanMoveNext())
            {
                if (this.ValidateStep(this.StepIndex))
                {
                    // NavigationDisabled is read again after ValidateStep, so a validator can veto
                    // the move by setting it even while returning true.
                    if (!this.NavigationDisabled)
                    {
                        this.StepIndex++;
                    }
                }
            }
        }
        protected virtual bool CanMoveBack()
        {
            // Back is allowed only from index 1 upward; at 0 or at the initial -1 it is false.
            return (this.StepIndex > 0) && (this.StepCount > 0) && !this.NavigationDisabled;
        }
        protected virtual void OnExecuteBack()
        {
            if (this.CanMoveBack())
            {
                // The decrement goes through the clamping setter, so the index cannot drop below
                // 0.
                this.StepIndex--;
            }
        }

        /// <summary>
        /// Refreshes the can-execute state of the Back and Next commands and of the base class's
        /// Cancel and Confirm commands, then calls OnStepChanged for subclasses.
        /// </summary>
        protected virtual void OnStepIndexChanged()
        {
            if (this.BackCommand != null) { this.BackCommand.RaiseCanExecuteChanged(); }
            if (this.NextCommand != null) { this.NextCommand.RaiseCanExecuteChanged(); }
            if (this.CancelCommand != null) { this.CancelCommand.RaiseCanExecuteChanged(); }
            if (this.ConfirmCommand != null) { this.ConfirmCommand.RaiseCanExecuteChanged(); }
            this.OnStepChanged();
        }
        protected virtual void OnStepChanged() { }
        protected virtual void OnStepCountChanged() { }
        /// <summary>
        /// The default accepts every step. Returning false makes OnExecuteNext leave StepIndex
        /// unchanged.
        /// </summary>
        protected virtual bool ValidateStep(int stepToValidate) { return true; }

        #endregion
    }
}
