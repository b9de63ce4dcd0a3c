/*
 * Keeps a zero-based StepIndex within StepCount steps, and Next and Back each check their guard
 * before moving it. Every change to either property re-queries the Next, Back and confirm
 * commands, so their enabled state follows the current step.
 */
using Prism.Commands;
using VallaNo.Infrastructure;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    /// <summary>
    /// Base for dialogs that walk through StepCount steps with Next and Back; derived classes act
    /// on the new StepIndex after the base has moved it.
    /// </summary>
    public class SteppedViewModel : DialogViewModelBase
    {
        int _stepIndex;
        int _stepCount;

        public SteppedViewModel()
        {
            NextCommand = new DelegateCommand(OnExecuteNextAsync, CanMoveNext);
            BackCommand = new DelegateCommand(OnExecuteBack, CanMoveBack);
        }

        public DelegateCommand NextCommand { get; }
        public DelegateCommand BackCommand { get; }

        public int StepIndex
        {
            get => _stepIndex;
            set => SetProperty(ref _stepIndex, value, OnStepIndexChanged);
        }

        public int StepCount
        {
            get => _stepCount;
            // Changing StepCount also refreshes the commands, because CanMoveNext depends on it.
            set => SetProperty(ref _stepCount, value, OnStepIndexChanged);
        }

        /// <summary>
        /// With StepCount 3, Next is allowed at index 0 and 1 but not at 2; a StepCount of 0 never
        /// allows it.
        /// </summary>
        protected virtual bool CanMoveNext() => StepIndex < StepCount - 1;

        protected virtual bool CanMoveBack() => StepIndex > 0;

        protected virtual void OnExecuteNextAsync()
        {
            // The guard is checked again because Execute can be called without a prior CanExecute
            // check.
            if (CanMoveNext()) StepIndex++;
        }

        protected virtual void OnExecuteBack()
        {
            if (CanMoveBack()) StepIndex--;
        }

        void OnStepIndexChanged()
        {
            NextCommand?.RaiseCanExecuteChanged();
            BackCommand?.RaiseCanExecuteChanged();
            ConfirmDialogCommand?.RaiseCanExecuteChanged();
        }
    }
}
