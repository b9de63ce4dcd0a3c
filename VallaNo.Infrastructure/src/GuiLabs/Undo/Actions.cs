/*
 * Undoable actions for the ActionManager to run and record. Subclasses of the abstract base supply
 * Execute and UnExecute. The property action uses reflection, and the two collection actions add
 * or remove one item. A Transaction registers itself on its manager when it is created and
 * collects what the manager records. It commits on Commit or Dispose, then replays its actions
 * forwards and undoes them backwards as one unit.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GuiLabs.Undo
{
    /// <summary>
    /// By default an action can always run and be undone, and it never merges with the action that
    /// follows it.
    /// </summary>
    public abstract class AbstractAction : IAction
    {
        public bool AllowToMergeWithPrevious { get; set; }

        public abstract void Execute();

        public abstract void UnExecute();

        public virtual bool CanExecute() => true;

        public virtual bool CanUnExecute() => true;

        public virtual bool TryToMerge(IAction followingAction) => false;
    }

    /// <summary>
    /// Sets a public property by name; undo restores the value it had before.
    /// </summary>
    public class SetPropertyAction : AbstractAction
    {
        private readonly object owner;
        private readonly PropertyInfo property;
        private readonly object value;
        /// <summary>
        /// This is captured on each Execute, so a redo after an undo reads the current value again
        /// before overwriting it.
        /// </summary>
        private object oldValue;

        public SetPropertyAction(object owner, string propertyName, object value)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            // A missing property fails here, at construction, rather than later when the action
            // runs.
            property = owner.GetType().GetProperty(propertyName)
                ?? throw new ArgumentException($"{owner.GetType().Name} has no property {propertyName}.", nameof(propertyName));
            this.value = value;
        }

        public override void Execute()
        {
            // The old value is read before the new one is written, so UnExecute can restore it.
            oldValue = property.GetValue(owner, null);
            property.SetValue(owner, value, null);
        }

        public override void UnExecute() => property.SetValue(owner, oldValue, null);
    }

    public class AddItemAction<T> : AbstractAction
    {
        private readonly ICollection<T> collection;
        private readonly T item;

        public AddItemAction(ICollection<T> collection, T item)
        {
            this.collection = collection;
            this.item = item;
        }

        public override void Execute() => collection.Add(item);

        public override void UnExecute() => collection.Remove(item);
    }

    /// <summary>
    /// Undo puts the item back at the index it had, when the collection is a list.
    /// </summary>
    public class RemoveItemAction<T> : AbstractAction
    {
        private readonly ICollection<T> collection;
        private readonly T item;
        /// <summary>
        /// A value of -1 means no list position was recorded, so undo falls back to Add.
        /// </summary>
        private int index = -1;

        public RemoveItemAction(ICollection<T> collection, T item)
        {
            this.collection = collection;
            this.item = item;
        }

        /// <summary>
        /// When the item is absent, ActionManager.RecordAction neither runs this action nor records
        /// it.
        /// </summary>
        public override bool CanExecute() => collection.Contains(item);

        public override void Execute()
        {
            // For example, removing y from the list [x, y, z] stores index 1, and undo inserts it
            // back at 1. A collection that is not an IList always stores -1.
            index = (collection as IList<T>)?.IndexOf(item) ?? -1;
            collection.Remove(item);
        }

        public override void UnExecute()
        {
            // If the list has shrunk below the stored index since the removal, the item is
            // appended instead of inserted.
            if (index >= 0 && collection is IList<T> list && index <= list.Count)
                list.Insert(index, item);
            else
                collection.Add(item);
        }
    }

    /// <summary>
    /// Groups the actions recorded while it is open, so that one undo reverses them all. Use it
    /// in a using block: Dispose commits it.
    /// </summary>
    public class Transaction : AbstractAction, IDisposable
    {
        private readonly List<IAction> actions = new List<IAction>();
        private ActionManager manager;

        protected Transaction(ActionManager manager)
        {
            this.manager = manager;
            // Opening pushes this transaction onto the manager's stack. Transactions must
            // therefore be committed innermost first, or CommitTransaction throws.
            manager?.OpenTransaction(this);
        }

        /// <summary>
        /// A null manager gives a transaction that records nothing, for callers without undo.
        /// </summary>
        public static Transaction Create(ActionManager actionManager) => new Transaction(actionManager);

        public bool IsEmpty => actions.Count == 0;

        internal void Add(IAction action) => actions.Add(action);

        public void Commit()
        {
            manager?.CommitTransaction(this);
            // Clearing the manager makes any further Commit or Dispose do nothing.
            manager = null;
        }

        public void Dispose() => Commit();

        public override void Execute()
        {
            foreach (var action in actions) action.Execute();
        }

        public override void UnExecute()
        {
            // The actions are undone in reverse order. For example, setting A and then B is undone
            // as B first, then A.
            for (int i = actions.Count - 1; i >= 0; i--) actions[i].UnExecute();
        }
    }
}
