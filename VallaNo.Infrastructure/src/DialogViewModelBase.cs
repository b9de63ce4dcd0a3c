/*
 * Implements IDialogAware so the Prism dialog service can open and close the dialog. Both commands
 * end by raising RequestClose, which the service handles by closing the window with the given
 * result.
 */
namespace VallaNo.Infrastructure
{
	using System;
	using Prism.Commands;
	using Prism.Services.Dialogs;

	/// <summary>
	/// Base for view models of Prism dialogs: Confirm runs ConfirmDialogCommandExecute (the
	/// subclass closes with its result), Cancel closes with ButtonResult.Cancel.
	/// </summary>
	public class DialogViewModelBase : ViewModelBase, IDialogAware
	{
		public DialogViewModelBase()
		{
			// Prism's DelegateCommand does not watch properties, so a subclass must call
			// ConfirmDialogCommand.RaiseCanExecuteChanged when its CanConfirmDialogCommandExecute
			// answer changes.
			ConfirmDialogCommand = new DelegateCommand(ConfirmDialogCommandExecute, CanConfirmDialogCommandExecute);
			CancelDialogCommand = new DelegateCommand(CancelDialogCommandExecute);
		}

		public event Action<IDialogResult> RequestClose;

		public DelegateCommand ConfirmDialogCommand { get; }

		public DelegateCommand CancelDialogCommand { get; }

		protected virtual void ConfirmDialogCommandExecute() => RaiseRequestClose(new DialogResult(ButtonResult.OK));

		protected virtual bool CanConfirmDialogCommandExecute() => true;

		protected virtual void CancelDialogCommandExecute() => RaiseRequestClose(new DialogResult(ButtonResult.Cancel));

		/// <summary>
		/// When nothing is subscribed, nothing happens and the dialog stays open.
		/// </summary>
		public virtual void RaiseRequestClose(IDialogResult dialogResult) => RequestClose?.Invoke(dialogResult);

		public virtual bool CanCloseDialog() => true;

		public virtual void OnDialogClosed() { }

		public virtual void OnDialogOpened(IDialogParameters parameters) { }
	}
}
