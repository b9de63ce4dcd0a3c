using System;
using System.Collections.Generic;

namespace GuiLabs.Undo
{
    /// <summary>
    /// Executes actions and keeps them in a history for undo and redo. While a transaction is
    /// open, recorded actions are collected and enter the history as one action when it commits.
    /// </summary>
    public class ActionManager
    {
        private readonly IActionHistory history = new SimpleHistory();
        private readonly Stack<Transaction> transactions = new Stack<Transaction>();

        public ActionManager()
        {
            history.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raised after an action is recorded, undone or redone, and after Clear.
        /// </summary>
        public event EventHandler CollectionChanged;

        /// <summary>
        /// True while an action runs, so change handlers can tell an undo or redo from a user edit.
        /// </summary>
        public bool ActionIsExecuting { get; private set; }

        public bool CanUndo => transactions.Count == 0 && history.CanMoveBack;

        public bool CanRedo => transactions.Count == 0 && history.CanMoveForward;

        public IEnumerable<IAction> EnumUndoableActions() => history.EnumUndoableActions();

        /// <summary>
        /// Executes the action and records it. An action recorded while another one runs is
        /// ignored, so setters that record their own changes are not recorded twice.
        /// </summary>
        public void RecordAction(IAction action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            if (ActionIsExecuting || !action.CanExecute()) return;

            Run(action.Execute);
            if (transactions.Count > 0)
            {
                transactions.Peek().Add(action);
            }
            else
            {
                history.AppendAction(action);
            }
        }

        public void Undo()
        {
            if (CanUndo) Run(history.MoveBack);
        }

        public void Redo()
        {
            if (CanRedo) Run(history.MoveForward);
        }

        public void Clear() => history.Clear();

        public void SetProperty(object owner, string propertyName, object value)
            => RecordAction(new SetPropertyAction(owner, propertyName, value));

        public void AddItem<T>(ICollection<T> collection, T item)
            => RecordAction(new AddItemAction<T>(collection, item));

        public void RemoveItem<T>(ICollection<T> collection, T item)
            => RecordAction(new RemoveItemAction<T>(collection, item));

        internal void OpenTransaction(Transaction transaction) => transactions.Push(transaction);

        /// <summary>
        /// Closes the innermost transaction; its actions join the enclosing one, or the history
        /// as one action when it is the outermost.
        /// </summary>
        internal void CommitTransaction(Transaction transaction)
        {
            if (transactions.Count == 0 || transactions.Peek() != transaction)
            {
                throw new InvalidOperationException("Only the innermost open transaction can be committed.");
            }
            transactions.Pop();
            if (transaction.IsEmpty) return;
            if (transactions.Count > 0)
            {
                transactions.Peek().Add(transaction);
            }
            else
            {
                history.AppendAction(transaction);
            }
        }

        private void Run(Action action)
        {
            ActionIsExecuting = true;
            try
            {
                action();
            }
            finally
            {
                ActionIsExecuting = false;
            }
        }
    }
}
