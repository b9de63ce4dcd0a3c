using System;
using System.Collections;
using System.Collections.Generic;

namespace GuiLabs.Undo
{
    /// <summary>
    /// The local internal representation of the historical
    /// data container.
    /// Exposes more internal capabilities of the collection.
    /// </summary>
    internal interface IActionHistory : IEnumerable<IAction>
    {
        /// <summary>
        /// Append a new action to the end of the history.
        /// </summary>
        /// <param name="newAction">The action to execute and store in history.</param>
        /// <returns>Whether the action was executed</returns>
        bool AppendAction(IAction newAction);

        /// <summary>
        /// Clear the history, removing all recorded actions.
        /// Don't unexecute them, but mark the current location as empty.
        /// </summary>
        void Clear();

        /// <summary>
        /// Restores the previous state after an action is unexecuted.
        /// </summary>
        void MoveBack();

        /// <summary>
        /// Restores the next state after an action is reexecuted.
        /// </summary>
        void MoveForward();

        /// <summary>
        /// Whether the UndoableDocument can be rolled back.
        /// Used for toggle buttons in the menu or toolbar.
        /// </summary>
        bool CanMoveBack { get; }
        
        /// <summary>
        /// Whether the UndoableDocument can move forward (redo changes).
        /// Used for toggle buttons in the menu or toolbar.
        /// </summary>
        bool CanMoveForward { get; }

        /// <summary>
        /// The number of actions in the history.
        /// Including the fact that TextRange operations
        /// effect count as one action.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// Returns all the undoable actions (the actions that endo 
        /// will execute) in the reverse order (i.e. the first
        /// action that would be undone is the last enumenated.)
        /// </summary>
        /// <returns></returns>
        IEnumerable<IAction> EnumUndoableActions();

        /// <summary>
        /// Returns all the redoable actions (the actions that redo
        /// will execute).
        /// </summary>
        /// <returns></returns>
        IEnumerable<IAction> EnumRedoableActions();

        /// <summary>
        /// Returns the last node that does not represent an action,
        /// but only a state in the data model's history
        /// </summary>
        SimpleHistoryNode CurrentState { get; }

        /// <summary>
        /// Notification that the collection has changed.
        /// </summary>
        event EventHandler CollectionChanged;
    }
}
