/*
 * Gives derived service classes a shared way to run work and report failures. Invoke and Try run
 * an action, and OnException either rethrows or, when Resilient, turns the exception into an error
 * ServiceEvent. OnProcessEvent then raises ServerEvent on the SynchronizationContext captured at
 * construction, or inline when there was none.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;

namespace VallaNo.ServiceModel {

    public class Component : IDisposable {
        
        /// <summary>
        /// Captured once by the parameterless constructor, so events reach the thread that created
        /// the component, such as a UI thread. A null value means events are raised inline.
        /// </summary>
        protected SynchronizationContext syncContext;
        public Component() {
            syncContext = SynchronizationContext.Current;
            Process.GetCurrentProcess().Disposed += new EventHandler(OnProcessDisposed);
        }

        protected virtual void OnProcessDisposed(object sender, EventArgs e) {
            
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the context capture and the process
        /// hook also happen here.
        /// </summary>
        public Component(bool resilient) : this() {
            Resilient = resilient;
        }

        private bool _Resilient = true;

        /// <summary>
        /// Reaches the virtual Dispose from the finalizer thread. An override can therefore run
        /// there, and again after an explicit call unless it suppresses finalization.
        /// </summary>
        ~Component() {
            Dispose();
        }

        /// <summary>
        /// If resilient, errors will be caught and broadcast on the server event channel
        /// </summary>
        public event EventHandler<ServiceEventArgs> ServerEvent;
        public bool Resilient {
            get { return _Resilient; }
            set { _Resilient = value; }
        }

        protected Threading.Guard Lock() {
            return new Threading.Guard(this);
        }

        protected virtual void OnProcessExited() {

        }

        protected virtual void OnException(Exception ex) {
            // With Resilient false the exception propagates to the caller of Invoke or Try;
            // otherwise it is reported and swallowed.
            if (!Resilient) throw ex;
            OnProcessEvent(ServiceEvent.AsError(ex));
        }

        protected virtual void OnProcessEvent(EventKind kind, string format, params object[] args) {
            OnProcessEvent(new ServiceEvent(kind, format, args));
        }

        protected virtual void OnProcessEvent(ServiceEvent item) {
            OnProcessEvent(new ServiceEventArgs(item));
        }

        protected virtual void OnProcessEvent(ServiceEventArgs e) {
            if (syncContext != null) {
                // Post is asynchronous, so handlers may run after OnProcessEvent has returned.
                syncContext.Post(FireOnServerEvent, e);
            }
            else FireOnServerEvent(e);
        }

        /// <summary>
        /// Takes object to fit the Post callback. Anything other than ServiceEventArgs, or an event
        /// with no subscribers, does nothing.
        /// </summary>
        private void FireOnServerEvent(object context) {
            if (context is ServiceEventArgs e && ServerEvent != null) {
                ServerEvent(this, e);
            }
        }

        protected Threading.Guard Lock(object context) {
            return new Threading.Guard(context);
        }

        public virtual void Dispose() {
            
        }

        public void Invoke(Action action) {
            try {
                action();
            }
            catch(Exception ex) {
                OnException(ex);
            }
        }

        /// <summary>
        /// Returns true only if the action finished. A failure caught while Resilient gives false,
        /// and a non-resilient failure propagates instead of returning.
        /// </summary>
        public bool Try(Action action) {
            bool ok = false;
            try {
                action();
                ok = true;
            }
            catch(Exception ex) {
                OnException(ex);
            }
            return ok;
        }
    }
}
