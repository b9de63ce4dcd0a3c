/*
 * Runs an action on the application's UI thread. When the caller is already on that thread the
 * action runs directly; otherwise Dispatcher.Invoke runs it there and blocks the caller until it
 * finishes.
 */
namespace VallaNo.Windows.Threading
{
  using System;


  using System.Windows;

  using System.Windows.Threading;
  

  public static class UIDispatcher
  {
    public static void Invoke(Action action)
    {
        if (Application.Current.Dispatcher.CheckAccess())
        {
            action();
            return;
        }
        
        Application.Current.Dispatcher.Invoke(action);
    }
    
    #region Private Methods
    
    /// <summary>
    /// Runs the state as an Action and ignores any state of another type.
    /// </summary>
    static void OnPostAction(object state)
    {
        var action = state as Action;
        
        if (action != null)
        {
            action();
        }
    }
    
    #endregion
  }
}
