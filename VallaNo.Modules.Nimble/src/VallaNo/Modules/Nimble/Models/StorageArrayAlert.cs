/*
 * Bindable alert with a title, message, severity mode and optional remediation action run by
 * FixCommand. A null or empty message means no alert: Show, HasError and HasWarning all require a
 * message, and Clear empties title and message. Setting Mode to Notification turns IsBlinking on,
 * and any other mode turns it off.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    public class StorageArrayAlert : BindableBase
    {
        private string message;
        private string remediationMessage;
        private string title;
        private AlertMode mode;
        private bool isBlinking;
        public StorageArrayAlert()
        {
            // FixCommand is enabled only while RemediationAction is set; CanExecute is
            // re-evaluated when the Set overload taking an action raises CanExecuteChanged.
            this.FixCommand = new DelegateCommand(this.OnFixCommandExecute, this.OnCanFixCommandExecute);
        }

        public DelegateCommand FixCommand { get; set; }

        public string Message
        {
            get { return this.message; }
            set
            {
                SetProperty(ref message, value);
                // Show depends on Message, so bindings are told to re-read it.
                this.RaisePropertyChanged("Show");
            }
        }

        public string RemediationMessage
        {
            get { return this.remediationMessage; }
            set { SetProperty(ref remediationMessage, value); }
        }

        public string Title
        {
            get { return this.title; }
            set
            {
                SetProperty(ref title, value);
                RaisePropertyChanged("Title");
            }
        }

        public AlertMode Mode
        {
            get { return this.mode; }
            set
            {
                SetProperty(ref mode, value);
                this.IsBlinking = (this.mode == AlertMode.Notification);
            }
        }

        public bool IsBlinking
        {
            get { return this.isBlinking; }
            set { SetProperty(ref isBlinking, value); }
        }


        public bool HasError
        {
            get { return !string.IsNullOrEmpty(this.Message) && this.Mode == AlertMode.Critical; }
        }

        public bool HasWarning
        {
            get { return !string.IsNullOrEmpty(this.Message) && this.Mode == AlertMode.Warning; }
        }

        public bool Show
        {
            get
            {
                return !string.IsNullOrEmpty(this.Message);
            }
        }

        /// <summary>
        /// Mode is assigned first, so Mode and IsBlinking already match the new alert when the
        /// Message change raises Show.
        /// </summary>
        public void Set(string message, AlertMode mode = AlertMode.Critical)
        {
            this.Mode = mode;
            this.Message = message;
        }

        /// <summary>
        /// Assigning RemediationAction alone does not refresh FixCommand; this overload raises
        /// CanExecuteChanged after assigning it.
        /// </summary>
        public void Set(string message, Action remediation, AlertMode mode = AlertMode.Critical)
        {
            this.Set(message, mode);
            this.RemediationAction = remediation;
            this.FixCommand.RaiseCanExecuteChanged();
        }


        public void Set(string title, string message, AlertMode mode = AlertMode.Critical)
        {
            this.Mode = mode;
            this.Title = title;
            this.Message = message;
        }

        /// <summary>
        /// Mode, IsBlinking and RemediationAction stay as they are; only emptying the message hides
        /// the alert.
        /// </summary>
        public void Clear()
        {
            this.Title = string.Empty;
            this.Message = string.Empty;
        }

        public Action RemediationAction { get; set; }

        private bool OnCanFixCommandExecute()
        {
            return RemediationAction != null;
        }

        private void OnFixCommandExecute()
        {
            RemediationAction?.Invoke() ;
        }
    }
}
