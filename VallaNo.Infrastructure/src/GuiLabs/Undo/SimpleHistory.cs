/*
 * Keeps the undo history as a doubly linked chain of nodes, with each action stored on both sides
 * of the link between two states. CurrentState marks the present position: undo runs the action
 * behind it and steps back, and redo runs the action ahead and steps forward. Length follows each
 * step. Every change raises CollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GuiLabs.Undo
{
    /// <summary>
    /// A state in the history: the action that led here from the previous state and the one
    /// that leads on to the next.
    /// </summary>
    public class SimpleHistoryNode
    {
        public SimpleHistoryNode() { }

        /// <summary>
        /// This links backwards only; the caller sets the previous node's NextAction and NextNode.
        /// </summary>
        public SimpleHistoryNode(IAction lastExistingAction, SimpleHistoryNode lastExistingState)
        {
            PreviousAction = lastExistingAction;
            PreviousNode = lastExistingState;
        }

        public IAction PreviousAction { get; set; }
        public IAction NextAction { get; set; }
        public SimpleHistoryNode PreviousNode { get; set; }
        public SimpleHistoryNode NextNode { get; set; }
    }

    /// <summary>
    /// A linear history: appending after an undo drops the redoable tail.
    /// </summary>
    internal class SimpleHistory : IActionHistory
    {
        private SimpleHistoryNode head = new SimpleHistoryNode();

        public SimpleHistoryNode CurrentState { get; private set; }

        public event EventHandler CollectionChanged;

        public SimpleHistory()
        {
            CurrentState = head;
        }

        public bool CanMoveBack => CurrentState.PreviousAction != null && CurrentState.PreviousNode != null;

        public bool CanMoveForward => CurrentState.NextAction != null && CurrentState.NextNode != null;

        /// <summary>
        /// The number of actions that can be undone from the current state.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Links an action that has already been executed and moves to the state after it.
        /// </summary>
        public bool AppendAction(IAction newAction)
        {
            // A merged action leaves CurrentState and Length unchanged and the method returns
            // false. The event is still raised because the previous action has changed.
            if (newAction.AllowToMergeWithPrevious && CurrentState.PreviousAction != null && CurrentState.PreviousAction.TryToMerge(newAction))
            {
                RaiseChanged();
                return false;
            }
            // Overwriting NextNode unlinks the old redo chain from this state, so it can no longer
            // be reached going forward.
            CurrentState.NextAction = newAction;
            CurrentState.NextNode = new SimpleHistoryNode(newAction, CurrentState);
            CurrentState = CurrentState.NextNode;
            Length++;
            RaiseChanged();
            return true;
        }

        public void Clear()
        {
            // Replacing head, rather than unlinking each node, drops the whole chain at once.
            head = new SimpleHistoryNode();
            CurrentState = head;
            Length = 0;
            RaiseChanged();
        }

        public void MoveForward()
        {
            if (!CanMoveForward)
            {
                throw new InvalidOperationException("Redo is not possible: there is no action to redo.");
            }
            // The action runs before CurrentState moves, so if Execute throws, the state and
            // Length stay unchanged; MoveBack follows the same order.
            CurrentState.NextAction.Execute();
            CurrentState = CurrentState.NextNode;
            Length++;
            RaiseChanged();
        }

        public void MoveBack()
        {
            if (!CanMoveBack)
            {
                throw new InvalidOperationException("Undo is not possible: there is no action to undo.");
            }
            CurrentState.PreviousAction.UnExecute();
            CurrentState = CurrentState.PreviousNode;
            Length--;
            RaiseChanged();
        }

        public IEnumerable<IAction> EnumUndoableActions()
        {
            var stack = new Stack<IAction>();
            // Walking back from CurrentState pushes the newest action first, so the stack
            // enumerates oldest first; after A, B, C it yields A, B, C.
            for (var node = CurrentState; node.PreviousAction != null; node = node.PreviousNode) stack.Push(node.PreviousAction);
            return stack;
        }

        public IEnumerable<IAction> EnumRedoableActions()
        {
            for (var node = CurrentState; node.NextAction != null; node = node.NextNode) yield return node.NextAction;
        }

        public IEnumerator<IAction> GetEnumerator() => EnumUndoableActions().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void RaiseChanged() => CollectionChanged?.Invoke(this, EventArgs.Empty);
    }
}
