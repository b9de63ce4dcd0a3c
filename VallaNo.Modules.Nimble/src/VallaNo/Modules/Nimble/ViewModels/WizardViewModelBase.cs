/*
 * Drives a step-by-step dialog: StepIndex and StepCount hold the position, and the Next and Back
 * commands move it one step at a time. Next advances only after ValidateStep passes for the
 * current step, and both commands are blocked while NavigationDisabled is set. Each change of
 * StepIndex refreshes the can-execute state of all four dialog commands, then calls the
 * OnStepChanged hook for subclasses.
 */
using VallaNo.Infrastructure;
using Prism.Commands;
using System;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class WizardViewModelBase : DialogViewModelBase
    {
        #region constructors

        public WizardViewModelBase()
        {
            this.NextCommand = new DelegateCommand(this.OnExecuteNextAsync, this.CanMoveNext);
            this.BackCommand = new DelegateCommand(this.OnExecuteBack, this.CanMoveBack);
        }

        #endregion

        #region public properties

        public int StepIndex
        {
            get { return _StepIndex; }
            set
            {
                // The incoming value is clamped to 0..StepCount-1 only for this comparison; with
                // StepCount 3 and index 2, setting 5 gives Min(2,5)=2, which equals the current
                // index, so nothing changes.
                if (Math.Max(0, Math.Min(StepCount - 1, value)) != _StepIndex)
                {
                    SetProperty(ref _StepIndex, value, OnStepIndexChanged);
                }
            }
        }

        public int StepCount
        {
            get { return _StepCount; }
            set { SetProperty(ref _StepCount, value, OnStepCountChanged); }
        }
        #endregion
        private int _StepCount;
        private bool _NavigationDisabled;
        /// <summary>
        /// Starts at -1, before the first step, so Back is disabled and Next is enabled once
        /// StepCount is positive, since -1 &lt; StepCount-1.
        /// </summary>
        private int _StepIndex = -1;

        #region commands

        public DelegateCommand NextCommand { get; private set; }
        public DelegateCommand BackCommand { get; private set; }
        #endregion

        protected bool NavigationDisabled
        {
            get { return _NavigationDisabled; }
            set { SetProperty(ref _NavigationDisabled, value); }
        }

        protected virtual bool CanMoveNext()
        {
            return (StepIndex < (StepCount - 1)) && (StepCount > 0) && !NavigationDisabled;
        }

        protected virtual void OnExecuteNextAsync()
        {
            if (CanMoveNext())
            {
                //Is current step Valid?
                if (ValidateStep(StepIndex))
                {
                    // Checked again after validation, so a ValidateStep override that sets
                    // NavigationDisabled stops the move.
                    if (!NavigationDisabled)
                    {
                        StepIndex++;
                    }
                }
            }
        }

        protected virtual bool CanMoveBack()
        {
            return StepIndex > 0 && StepCount > 0 && !NavigationDisabled;
        }

        protected virtual void OnExecuteBack()
        {
            if (CanMoveBack())
            {
                StepIndex--;
            }
        }

        protected virtual void OnStepIndexChanged()
        {
            // CanMoveNext and CanMoveBack read StepIndex, so bound controls must re-query them
            // after every move.
            BackCommand?.RaiseCanExecuteChanged();
            NextCommand?.RaiseCanExecuteChanged();
            CancelDialogCommand?.RaiseCanExecuteChanged();
            ConfirmDialogCommand?.RaiseCanExecuteChanged();

            OnStepChanged();
        }

        protected virtual void OnStepChanged()
        {
        }

        protected virtual void OnStepCountChanged()
        {
        }

        /// <summary>
        /// Accepts every step by default; an override returning false keeps Next on the current
        /// step.
        /// </summary>
        protected virtual bool ValidateStep(int stepToValidate)
        {
            return true;
        }
    }
}
