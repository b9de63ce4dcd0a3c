/*
 * Carries an EditableLabel rename to its commands. AcceptEdit starts true, so a handler must clear
 * it to reject the edit.
 */
using System;

namespace VallaNo.Windows.Controls
{
   public class EditableLabelEventArgs : EventArgs
   {
      public EditableLabelEventArgs()
      {
         AcceptEdit = true;
      }

      public EditableLabel Source { get; set; }

      public string CurrentText { get; set; }

      public string NewText { get; set; }

      public bool AcceptEdit { get; set; }
   }
}
