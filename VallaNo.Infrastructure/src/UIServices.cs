using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// UIServices: provides utilities to run
    /// for swithing application state
    /// </summary>
    public static class UIServices
    {
        /// <summary>
        /// Flag that defines whether
        /// the application is busy
        /// </summary>
        private static bool IsBusy;

        /// <summary>
        /// Sets the state of the application to busy. 
        /// If the user is doing anything in the application,
        /// such as moving the mouse or pressing keys on the keyboard,
        /// subsequently or repeatedly calling this method has
        /// no effect, which is the typical scenario. Only after
        /// a period of inactivity the timer will set the application
        /// state back to idle. However, if a long-running process completes
        /// and the user has been idle (but still within the idle threshold),
        /// the application state will still be busy and you should therefor reset
        /// its state to idle at the end of that long-running process
        /// i.e. SetBusyState(false)
        /// </summary>
        public static void SetBusyState()
		{
			SetBusyState(true);
		}

        /// <summary>
        /// Sets the state of the application to true or false
        /// </summary>
        /// <param name="busy"></param>
        private static void SetBusyState(bool busy)
		{
            // A call with the current state does nothing, so only the first busy call in a busy
            // spell creates a timer.
            if (busy != IsBusy)
			{
				IsBusy = busy;
				// OverrideCursor puts the wait cursor over the whole application until it is set
				// back to null.
				Mouse.OverrideCursor = busy ? Cursors.Wait : null;

				if (IsBusy)
				{
					// This constructor starts the timer at once. At ApplicationIdle priority it
					// ticks only after the dispatcher has run all higher-priority work, so the
					// cursor stays busy until the UI is idle.
					new DispatcherTimer(TimeSpan.FromSeconds(0),
                        DispatcherPriority.ApplicationIdle, DispatcherTimer_Tick,
                        Application.Current.Dispatcher);
				}
			}
		}

        /// <summary>
        /// Dispatches the Main UI application so that
        /// user activity is registered
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private static void DispatcherTimer_Tick(object sender, EventArgs e)
		{            
			DispatcherTimer timer = sender as DispatcherTimer;

			if (timer != null)
			{
				SetBusyState(false);
				// Stopping ends further ticks. The instance is not stored, so once stopped it can
				// be collected.
				timer.Stop();
			}
		}
    }
}
