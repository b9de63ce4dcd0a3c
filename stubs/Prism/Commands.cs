// Stand-in for the Prism library (Prism.Commands: delegate and composite commands), written for this project.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// Shared part of the delegate commands: CanExecuteChanged (raised on the thread that built the
    /// command), IsActive, and re-querying CanExecute when an observed property changes.
    /// </summary>
    public abstract class DelegateCommandBase : ICommand, IActiveAware
    {
        readonly SynchronizationContext _context = SynchronizationContext.Current;
        bool _isActive;

        public event EventHandler CanExecuteChanged;
        public event EventHandler IsActiveChanged;

        public bool IsActive
        {
            get => _isActive;
            set { if (_isActive == value) return; _isActive = value; IsActiveChanged?.Invoke(this, EventArgs.Empty); }
        }

        public void RaiseCanExecuteChanged()
        {
            var handler = CanExecuteChanged;
            if (handler == null) return;
            if (_context != null && _context != SynchronizationContext.Current) _context.Post(_ => handler(this, EventArgs.Empty), null);
            else handler(this, EventArgs.Empty);
        }

        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
        void ICommand.Execute(object parameter) => Execute(parameter);
        protected abstract bool CanExecute(object parameter);
        protected abstract void Execute(object parameter);

        /// <summary>Watches each property along a path such as () => A.B and re-queries CanExecute when one changes.</summary>
        protected void ObservesPropertyInternal(LambdaExpression propertyExpression)
        {
            // Observing the same path twice adds a second watcher here, so one change raises
            // CanExecuteChanged twice; Prism throws an ArgumentException for a property that is
            // already observed.
            var members = new List<MemberInfo>();
            var e = propertyExpression.Body;
            while (e is MemberExpression m) { members.Insert(0, m.Member); e = m.Expression; }
            if (!(e is ConstantExpression root)) throw new NotSupportedException("Only a property path on an object is observed: " + propertyExpression);
            new PathNode(members, 0, RaiseCanExecuteChanged).Attach(root.Value);
        }

        sealed class PathNode
        {
            readonly MemberInfo _member; readonly PathNode _next; readonly Action _changed;
            INotifyPropertyChanged _source;

            public PathNode(List<MemberInfo> members, int index, Action changed)
            {
                _member = members[index]; _changed = changed;
                if (index + 1 < members.Count) _next = new PathNode(members, index + 1, changed);
            }

            public void Attach(object owner)
            {
                if (_source != null) _source.PropertyChanged -= OnChanged;
                _source = owner as INotifyPropertyChanged;
                if (_source != null) _source.PropertyChanged += OnChanged;
                _next?.Attach(Value(owner));
            }

            object Value(object owner) => owner == null ? null
                : _member is PropertyInfo p ? p.GetValue(owner) : ((FieldInfo)_member).GetValue(owner);

            void OnChanged(object sender, PropertyChangedEventArgs e)
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != _member.Name) return;
                _next?.Attach(Value(sender));
                _changed();
            }
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;
        Func<bool> _canExecute;

        public DelegateCommand(Action executeMethod) : this(executeMethod, () => true) { }

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute() => _execute();
        public bool CanExecute() => _canExecute();
        protected override void Execute(object parameter) => Execute();
        protected override bool CanExecute(object parameter) => CanExecute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecute = canExecuteExpression.Compile();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;
        Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, _ => true) { }

        /// <summary>
        /// Prism's DelegateCommand&lt;T&gt; throws InvalidCastException at construction when T is a
        /// value type that is not Nullable; this stub has no such check, so a null parameter with
        /// such a T fails only when it is cast in Execute or CanExecute.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
        {
            _execute = executeMethod ?? throw new ArgumentNullException(nameof(executeMethod));
            _canExecute = canExecuteMethod ?? throw new ArgumentNullException(nameof(canExecuteMethod));
        }

        public void Execute(T parameter) => _execute(parameter);
        public bool CanExecute(T parameter) => _canExecute(parameter);
        protected override void Execute(object parameter) => Execute((T)parameter);
        protected override bool CanExecute(object parameter) => CanExecute((T)parameter);

        public DelegateCommand<T> ObservesProperty<TType>(Expression<Func<TType>> propertyExpression)
        {
            ObservesPropertyInternal(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var canExecute = canExecuteExpression.Compile();
            _canExecute = _ => canExecute();
            ObservesPropertyInternal(canExecuteExpression);
            return this;
        }
    }

    /// <summary>
    /// One command that runs every registered command. With monitorCommandActivity, only the
    /// registered commands that are IActiveAware and active (or not IActiveAware) count.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        /// <summary>
        /// Prism's CompositeCommand exposes this list as RegisteredCommands; this stub does not.
        /// </summary>
        readonly List<ICommand> _commands = new List<ICommand>();
        readonly bool _monitorCommandActivity;

        public CompositeCommand() { }
        public CompositeCommand(bool monitorCommandActivity) { _monitorCommandActivity = monitorCommandActivity; }

        public event EventHandler CanExecuteChanged;

        public virtual void RegisterCommand(ICommand command)
        {
            if (command == this) throw new ArgumentException("A composite command cannot hold itself.");
            lock (_commands)
            {
                if (_commands.Contains(command)) throw new InvalidOperationException("The command is already registered.");
                _commands.Add(command);
            }
            command.CanExecuteChanged += OnChildChanged;
            if (_monitorCommandActivity && command is IActiveAware a) a.IsActiveChanged += OnChildChanged;
            OnChildChanged(this, EventArgs.Empty);
        }

        public virtual void UnregisterCommand(ICommand command)
        {
            lock (_commands) if (!_commands.Remove(command)) return;
            command.CanExecuteChanged -= OnChildChanged;
            if (command is IActiveAware a) a.IsActiveChanged -= OnChildChanged;
            OnChildChanged(this, EventArgs.Empty);
        }

        /// <summary>True when at least one command counts and every counted command can execute.</summary>
        public virtual bool CanExecute(object parameter)
        {
            var counted = Counted();
            return counted.Length > 0 && counted.All(c => c.CanExecute(parameter));
        }

        public virtual void Execute(object parameter)
        {
            foreach (var command in Counted()) command.Execute(parameter);
        }

        protected virtual bool ShouldExecute(ICommand command)
            => !_monitorCommandActivity || !(command is IActiveAware a) || a.IsActive;

        ICommand[] Counted() { lock (_commands) return _commands.Where(ShouldExecute).ToArray(); }

        /// <summary>
        /// CanExecuteChanged is raised on the calling thread here; Prism's CompositeCommand posts
        /// it to the synchronization context it captured when built, as DelegateCommandBase in this
        /// stub does.
        /// </summary>
        void OnChildChanged(object sender, EventArgs e) => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
