/*
 * Runs a two-step wizard for a basic scenario: step 0 checks capacity and backup window, and step
 * 1 requires a configuration, which is generated on entering that step. The scenario comes from a
 * CreateBasicScenarioNotification. Its backup schedule is chosen from the default schedules in
 * Schemes or sent to the scheme editor through an "EditBackupScheme" broadcast. Confirming copies
 * the chosen configuration's products into the scenario and places a clone of it back on the
 * notification.
 */
using VallaNo.ComponentModel;
using VallaNo.Data;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.Windows.Controls;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class BasicScenarioViewModel : ConfigurationViewModel
    {
        ObservableCollection<DataRetentionScheme> _Schemes = null;
        DelegateCommand _EditSchemeCommand = null;
        bool _IsSchemeEditorActive = false;

        public BasicScenarioViewModel(IMessageBoxService messageBoxService): base(messageBoxService)
        {
            StepCount = 2;
            StepIndex = 0;
        }
       

        protected override void OnNotificationChanged()
        {
            // Each new notification restarts at step 0 and drops the cached Schemes, so the next
            // read rebuilds it for the new scenario; the change notice makes bindings re-read. The
            // notification is expected to be a CreateBasicScenarioNotification.
            StepIndex = 0;
            Scenario = (Notification as CreateBasicScenarioNotification).Scenario;
            _Schemes = null;
            RaisePropertyChanged(nameof(Schemes));
            base.OnNotificationChanged();
        }

        public ObservableCollection<DataRetentionScheme> Schemes
        {
            get
            {
                if (_Schemes == null)
                {
                    _Schemes = new ObservableCollection<DataRetentionScheme>();
                   
                        _Schemes.AddRange(DataRepository.Instance.GetDefaultSchedules());
                    
                    // A scenario without a schedule gets the first default, or null if there are
                    // none. A schedule not among the defaults is appended so it stays selectable.
                    // Reading Schemes here returns the list being built, because _Schemes is
                    // already set.
                    if (Scenario != null)
                    {
                        if (Scenario.BackupSchedule == null)
                        {
                            Scenario.BackupSchedule = Schemes.Count > 0 ? Schemes[0] : null;
                        }
                        else if (!_Schemes.Contains(Scenario.BackupSchedule))
                        {
                            _Schemes.Add(Scenario.BackupSchedule);
                        }
                    }
                }

                return _Schemes;
            }
        }        

        public DelegateCommand EditSchemeCommand
        {
            get
            {
                if (_EditSchemeCommand==null)
                {
                    _EditSchemeCommand = new DelegateCommand(OnEditBackupScheme);
                }

                return _EditSchemeCommand;
            }
        }

        public bool IsSchemeEditorActive
        {
            get { return _IsSchemeEditorActive; }
            set { SetProperty(ref _IsSchemeEditorActive, value); }
        }

        protected void OnEditBackupScheme()
        {
            if (Scenario!=null && Scenario.BackupSchedule!=null)
            {
                // Application and emulation are fixed to Veeam and StoreOnceSystem, and the editor
                // uses them to decide which retention models to allow.
                DataRetentionSchemeEdict data = new DataRetentionSchemeEdict(BackupApplications.Veeam, TargetEmulation.StoreOnceSystem, Scenario.BackupSchedule);
                BroadcastService.Send("EditBackupScheme",data);
                IsSchemeEditorActive = true;
            }
        }

        protected override bool ValidateStep(int stepToValidate)
        {
            if (stepToValidate==0)
            {
                // Clears any earlier message before the step 0 checks. The first failing check
                // returns the result of AsError with its message.
                SetError("");
                if (Scenario.ExplicitCapacity <= 0)
                {
                    return AsError(UIStrings.ERROR_BasicMode_CapacityRequired);
                }

                if (Scenario.BackupWindow.Duration == TimeSpan.Zero)
                {
                    return AsError(UIStrings.ERROR_BasicMode_BackupWindow_Required);
                }

                return true;
            }
            else if (stepToValidate==1)
            {
                if (SelectedConfiguration == null)
                {
                    return AsError(UIStrings.ERROR_Configuration_Required);
                }

                return true;
            }

            return base.ValidateStep(stepToValidate);
        }

        protected override void OnStepChanged()
        {
            base.OnStepChanged();
            // Configurations are built on entering step 1, so they reflect the capacity and window
            // validated in step 0.
            if (StepIndex==1)
            {
                GenerateConfigurations();
            }
        }

        protected override bool OnConfirm()
        {
            SetError("");
            if (SelectedConfiguration==null)
            {
                SetError(UIStrings.ERROR_Configuration_Required);
                return false;
            }

            //collapse the selected config into the Scenario:
            Scenario.Products.Clear();
            foreach (var item in SelectedConfiguration.Products)
            {
                Scenario.Products.Add(item);
            }

            // True only when the chosen configuration supplied at least one product.
            Scenario.IsConfigured = Scenario.Products.Count > 0;

            //derive the notification for UI display:
            var notification = Notification as CreateBasicScenarioNotification;
            if (notification != null)
            {
                // The notification gets a clone, so it holds a snapshot separate from the Scenario
                // this view model keeps editing.
                notification.Scenario = Scenario.Clone() as Scenario;
            }

            return base.OnConfirm();
        }
    }
}
