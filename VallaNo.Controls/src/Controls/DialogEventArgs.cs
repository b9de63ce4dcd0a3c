/*
 * Argument passed to Dialog's commands. Context carries the dialog's DataItem, and a submit or
 * validate handler sets Cancel to keep the dialog open.
 */
using System;

namespace VallaNo.Windows.Controls
{
   public class DialogEventArgs : EventArgs
   {
      public DialogEventArgs() : this(false, null)
      {
      }

      public DialogEventArgs(object context) : this(false, context)
      {
      }

      public DialogEventArgs(bool cancel, object context)
      {
         Cancel = cancel;
         Context = context;
      }

      public bool Cancel { get; set; }

      public object Context { get; set; }
   }
}
