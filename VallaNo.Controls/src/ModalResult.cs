using System;
using System.Windows;
using VallaNo.Windows.Data;

namespace VallaNo.Windows
{
    /// <summary>
    /// Represents a response from the ModalService when calling ModalService.Show
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ModalResult<T> : IModalResult
        where T : class
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ModalResult()
        {
        }

        #region Props
        /// <summary>
        /// The reference to the currently active modal context
        /// </summary>
        private IModalPresenter _Presenter;
        public IModalPresenter Presenter
        {
            get { return _Presenter; }
            // Assigning the presenter also points the presenter back at this result, so a later
            // ModalService.Complete reaches this instance. Assigning the same presenter again does
            // nothing.
            internal set
            {
                if (value != _Presenter)
                {
                    _Presenter = value;
                    // Dereferences the new value. Assigning null only works while the field is
                    // already null, which is the case in the factory helpers below.
                    _Presenter.ModalResult = this;
                    AutoWireContext();
                }
            }
        }
        /// <summary>
        /// Any piece of business data that was passed to the ModalService during the invocation of IModalContext.Show(data)
        /// </summary>
        public T Context { get; internal set; }
        /// <summary>
        /// Whether or not the current context operation succeeded without any issues. The default is false.
        /// </summary>
        public bool Succeeded { get; set; }
        /// <summary>
        /// Any error message that occurred during processing the request
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Any exception message that occurred during processing of the request
        /// </summary>
        public string Exception { get; set; }

        #endregion

        #region Methods
        /// <summary>
        /// Schedules an action that will be invoked when the modal operation is complete regardless of the outcome
        /// </summary>
        /// <param name="action"></param>
        public void Then(Action<ModalResult<T>> action)
        {
           thenAction = action;
        }
        /// <summary>
        /// Schedules an action that will be invoked when the modal operation completes successfully
        /// </summary>
        /// <param name="action"></param>
        public void OnSuccess(Action<ModalResult<T>> action)
        {
            // Re-reads Context from the presenter's view model before storing the callback. If the
            // result already completed successfully, the action runs at once instead of waiting.
            AutoWireContext();
            successAction = action;
            if (completed.HasValue && completed.Value && action != null)
                action(this);
        }
        /// <summary>
        /// Schedules an action that will be invoked when the modal operation is cancelled
        /// </summary>
        /// <param name="action"></param>
        public void OnCancelled(Action<ModalResult<T>> action)
        {
            AutoWireContext();
            cancelAction = action;
            // Completion that has not happened yet (null) and a cancel (false) are told apart, so
            // this runs at once only after a cancel.
            if (completed.HasValue && completed.Value == false && action != null)
                action(this);
        }

        private Action<ModalResult<T>> thenAction;
        private Action<ModalResult<T>> successAction;
        private Action<ModalResult<T>> cancelAction;
        private bool? completed;
        /// <summary>
        /// Records the outcome and runs the Then action. An exception from the callback is traced
        /// and swallowed, so Complete never fails because of a handler.
        /// </summary>
        public virtual void OnCompleted(bool completed)
        {
            try
            {
                AutoWireContext();
                // The outcome is stored after the context refresh, so a handler reading Context
                // sees the presenter's latest item.
                this.completed = completed;
                if(thenAction != null)
                {
                    thenAction(this);
                }
                OnInvokeSuccessOrFail(completed);
            }
            catch(System.Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }
        private void OnInvokeSuccessOrFail(bool completed)
        {
            try
            {
                if (completed)
                {
                    if (successAction != null)
                        successAction(this);
                }
                else if (cancelAction != null)
                    cancelAction(this);
            }
            catch(System.Exception ex)
            {
                Error.PublishQuietly(ex);
            }
        }
        #endregion

        #region Static Helpers

        /// <summary>
        /// Each read builds a new instance, so callbacks attached to one result never leak into
        /// another.
        /// </summary>
        static public ModalResult<T> Empty
        {
            get
            {
                return new ModalResult<T>() { Succeeded = false, ErrorMessage = string.Empty, Exception = string.Empty, Context = null, Presenter = null };
            }
        }
        static public ModalResult<T> Success
        {
            get
            {
                return new ModalResult<T>() { Succeeded = true, ErrorMessage = string.Empty, Exception = string.Empty, Context = null, Presenter = null };
            }
        }
        /// <summary>
        /// Keeps the full exception text in Exception and only the message in ErrorMessage. ex must
        /// not be null.
        /// </summary>
        static public ModalResult<T> FromException(System.Exception ex, IModalPresenter presenter, T context = null)
        {
            return new ModalResult<T>() { Succeeded = false, ErrorMessage = ex.Message, Exception = ex.ToString(), Context = context, Presenter = presenter };
        }
        #endregion

        #region Misc
        /// <summary>
        /// Context comes from an IItemViewModel found first on the presenter's DataContext, then on
        /// its Content's DataContext. When the item is not a T, Context becomes null. When neither
        /// view model is found, Context is left as it was.
        /// </summary>
        private void AutoWireContext()
        {
            try
            {
                FrameworkElement element = _Presenter as FrameworkElement;
                if (element != null)
                {
                    if(element.DataContext != null && element.DataContext is IItemViewModel)
                    {
                        IItemViewModel item = element.DataContext as IItemViewModel;
                        this.Context = item.GetItem() as T;
                    }
                    else if(_Presenter.Content != null && _Presenter.Content is FrameworkElement && ((FrameworkElement)_Presenter.Content).DataContext != null && ((FrameworkElement)_Presenter.Content).DataContext is IItemViewModel)
                    {
                        IItemViewModel item = ((FrameworkElement)_Presenter.Content).DataContext as IItemViewModel;
                        this.Context = item.GetItem() as T;
                    }
                }
            }
            catch(System.Exception ex)
            {
                Error.PublishQuietly(ex);
            }
        }
        #endregion
    }
}
