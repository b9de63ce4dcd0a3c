/*
 * Backs a dialog that edits capacity requirements passed in under the "requirements" key.
 * OnDialogOpened stores a clone in Requirements. The CAGR and ChangeRate properties show its
 * annual growth and daily change rates as percentages and write edits straight back as fractions.
 * ConfirmCommand sends the edited object back with a result chosen from its string argument.
 */
using VallaNo.Infrastructure;
using VallaNo.IO;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Services.Nimble.Helpers;
using Nimble.Data;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class CapacityRequirementsDialogViewModel : ViewModelBase, IDialogAware
    {
        private DelegateCommand<string> _confirmCommand;

        public DelegateCommand<string> ConfirmCommand => _confirmCommand ?? (_confirmCommand = new DelegateCommand<string>(CloseDialogCommandExecute));

        #region Fields

        private CapacityRequirements requirements;
        /// <summary>
        /// CAGR returns this value only while Requirements is null; it starts at 30.
        /// </summary>
        private int cagr = 30;
        private double changeRate;
        private NumBaseCapacity capacityUnit; 

        #endregion Fields

        #region Constructors

        public CapacityRequirementsDialogViewModel()
        {

        }

        #endregion Constructors

        #region Properties

        public event Action<IDialogResult> RequestClose;

        public CapacityRequirements Requirements
        {
            get => requirements;
            // CAGR and ChangeRate are computed from this object, so both are announced again
            // whenever it is replaced.
            set => SetProperty(ref requirements, value, () =>
            {
                RaisePropertyChanged(nameof(CAGR));
                RaisePropertyChanged(nameof(ChangeRate));                
            });
        }

        public int CAGR

        {
            get
            {
                if (Requirements == null)
                {
                    return cagr;
                }
                else
                {
                   // Converts the stored fraction to a whole percent by truncation: 0.075 becomes
                   // 7.5, then 7.
                   return (int)(Requirements.AnnualGrowthRate*100) ; 
                }
            }
            set
            {
                SetProperty(ref cagr, value);
                if (requirements != null)
                {
                    // Dividing by 100.0 keeps the division in floating point: integer 7 / 100
                    // would give 0, while 7 / 100.0 gives 0.07.
                    Requirements.AnnualGrowthRate = cagr / 100.0;
                }
            }
        }

        public double ChangeRate
        {
            get
            {
                if (Requirements == null)
                {
                    return 0;
                }
                else
                {
                    // With no Requirements this reads 0, whatever was last assigned.
                    return Requirements.DailyChangeRate * 100;
                }
            }
            set
            {
                SetProperty(ref changeRate, value);
                if (requirements != null)
                {
                    // Stored as a fraction and shown as a percent: a setting of 2.5 writes 0.025
                    // and reads back as 2.5.
                    Requirements.DailyChangeRate = changeRate / 100;
                }
            }
        }

        public NumBaseCapacity CapacityUnit
        {
            get => capacityUnit;
            set => SetProperty(ref capacityUnit, value);
        }

        #endregion Properties

        #region Dialog specific overrides

        public void OnDialogOpened(IDialogParameters parameters)
        {
            var param = parameters.GetValue<CapacityRequirements>("requirements");
            // The dialog edits the object returned by Clone, not the one held in the parameters,
            // and that edited object is what CloseDialogCommandExecute sends back.
            Requirements = param.Clone();
        }
        
        public bool CanCloseDialog()
        {
            return true;
        }

        protected virtual void CloseDialogCommandExecute(string parameter)
        {
            var result = ButtonResult.None;
            var p = new DialogParameters
            {
                {"requirements", Requirements }
            };
         
            // Matching ignores case, so "True" and "TRUE" give OK. Any other value, or null,
            // leaves ButtonResult.None. The edited requirements are sent in every case.
            if (parameter?.ToLower() == "true")
                result = ButtonResult.OK;
            else if (parameter?.ToLower() == "false")
                result = ButtonResult.Cancel;

            RaiseRequestClose(new DialogResult(result, p));
        }

        public virtual void RaiseRequestClose(IDialogResult dialogResult)
        {
            // Copies the event to a local before the null check; with no subscriber the close
            // request is dropped.
            var handler = RequestClose;
            if (handler != null)
                handler(dialogResult);
        }

        public void OnDialogClosed()
        {
        }
        #endregion Dialog specific overrides
    }
}
