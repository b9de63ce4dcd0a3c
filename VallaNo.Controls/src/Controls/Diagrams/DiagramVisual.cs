/*
 * Base diagram element that adds selection state, flag testing, debounced deferred actions and a
 * registry of connection point visuals keyed by Id. Connection point visuals register themselves,
 * drop out automatically when they unload, and lay out their connectors over the element's local
 * rectangle whenever dependent visuals are laid out. Lookups and connector queries walk that
 * registry, and ShapeVisual extends both with its own points before falling back to it.
 */
using VallaNo.Windows.Input;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace VallaNo.Windows.Controls.Diagrams
{
    public class DiagramVisual : CartesianVisual, IDiagramVisual
    {
        /// <summary>
        /// IsSelected defaults to false; changes drive the Selected and Unselected visual states
        /// through OnDependencyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = Control.RegisterProperty<bool, DiagramVisual>(nameof(IsSelected), false);
        public static readonly DependencyProperty FlagsProperty = Control.RegisterProperty<DiagramVisualFlags, DiagramVisual>(nameof(Flags), DiagramVisualFlags.None);

        /// <summary>
        /// One timer is shared by every DelayInvoke call, and its Tag carries the action to run.
        /// </summary>
        private DispatcherTimer delayTimer;
        /// <summary>
        /// Keyed by IConnectionPointVisual.Id, so a second visual with an Id that is already
        /// registered is ignored.
        /// </summary>
        private Dictionary<string, IConnectionPointVisual> ConnectionPointVisuals = new Dictionary<string, IConnectionPointVisual>();

        public DiagramVisual()
        {
            // Focusable must be true for the Focus call in OnPreviewMouseDown to take keyboard
            // focus.
            Focusable = true;
            
            // Created on the element's dispatcher, so Tick and the deferred action run on the UI
            // thread.
            delayTimer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
            delayTimer.Tick += OnDelayTick;
        }

        #region Overrideables

        /// <summary>
        /// Stops the timer before invoking, so each DelayInvoke runs its action once rather than on
        /// every interval.
        /// </summary>
        private void OnDelayTick(object sender, EventArgs e)
        {
            if (delayTimer != null)
            {
                delayTimer.Stop();
                ((Action)delayTimer.Tag).Invoke();
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Setting Tag replaces any pending action, so a second call before the tick wins:
        /// DelayInvoke(300, a) followed by DelayInvoke(300, b) runs only b.
        /// </summary>
        protected void DelayInvoke(int milliseconds, Action action)
        {
            delayTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            delayTimer.Tag = action;
            delayTimer.Start();
        }

        #endregion

        #region Properties

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public DiagramVisualFlags Flags
        {
            get => (DiagramVisualFlags)GetValue(FlagsProperty);
            set => SetValue(FlagsProperty, value);
        }

        #endregion

        #region Object Model

        /// <summary>
        /// True only when every bit of which is set: with Flags = A|B, HasFlag(A) is true,
        /// HasFlag(A|C) is false, and HasFlag(None) is always true.
        /// </summary>
        public bool HasFlag(DiagramVisualFlags which)
        {
            return (Flags & which) == which;
        }
        
        #endregion

        #region Overrides

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsSelectedProperty)
            {
                OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
                return;
            }
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // This runs on the tunneling preview, so focus moves here on any button press even if
            // a descendant handles the bubbling event.
            Focus();
        }

        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            GoToState(newValue ? "Selected" : "Unselected");
        }

        /// <summary>
        /// Each registered connection point visual lays out its connectors over the rectangle from
        /// (0, 0) to the given size.
        /// </summary>
        protected override void LayoutDependentVisuals(Size size)
        {
            base.LayoutDependentVisuals(size);

            foreach (var key in ConnectionPointVisuals.Keys)
            {
               ConnectionPointVisuals[key].LayoutConnectors(new Rect(0, 0, size.Width, size.Height));
            }
        }
        #endregion

        #region IDiagramVisual

        object IDiagramVisual.DataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        object IDiagramVisual.Tag
        {
            get => Tag;
            set => Tag = value;
        }

        #endregion

        #region ConnectionPoint Registration

        /// <summary>
        /// Asks each registered visual in dictionary enumeration order and returns the first
        /// non-null match, or null when none knows the Id.
        /// </summary>
        public virtual ConnectionPoint FindConnectionPoint(string which)
        {
            ConnectionPoint connectionPoint = null;
            foreach(var key in ConnectionPointVisuals.Keys)
            {
                connectionPoint = ConnectionPointVisuals[key].QueryConnectionPoint(which);
                if (connectionPoint != null)
                    break;
            }

            return connectionPoint;
        }

        /// <summary>
        /// Null visuals and duplicate Ids are ignored. Element visuals get an Unloaded handler so
        /// they unregister themselves, and the parent view, when present, is asked to rebind
        /// connectors.
        /// </summary>
        public void RegisterConnectionPointVisual(IConnectionPointVisual visual)
        {
            if (visual != null && !ConnectionPointVisuals.ContainsKey(visual.Id))
            {
                if( visual is FrameworkElement fe)
                {
                    fe.Unloaded += OnConnectionPointVisualUnloaded;
                }

                ConnectionPointVisuals.Add(visual.Id, visual);

                if (ParentView != null)
                {
                    ParentView.QueueOperation(DiagramOperationFlags.BindConnectors);
                }
            }
        }

        /// <summary>
        /// Fires when a registered element unloads and removes it from the registry.
        /// </summary>
        private void OnConnectionPointVisualUnloaded(object sender, RoutedEventArgs e)
        {
            var visual = sender as IConnectionPointVisual;
            if( visual != null)
            {
                UnregisterConnectionPointVisual(visual);
            }
        }

        /// <summary>
        /// Removes by Id and detaches the Unloaded handler hooked during registration; Ids that
        /// were never registered are ignored.
        /// </summary>
        public void UnregisterConnectionPointVisual(IConnectionPointVisual visual)
        {
            if (ConnectionPointVisuals.ContainsKey(visual.Id))
            {
                ConnectionPointVisuals.Remove(visual.Id);

                if (visual is FrameworkElement fe)
                {
                    fe.Unloaded -= OnConnectionPointVisualUnloaded;
                }
            }
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Only sourced == true gathers connectors from the registered visuals; null or false
        /// yields an empty list at this level.
        /// </summary>
        public virtual List<Connector> QueryConnectors(bool? sourced = default)
        {
            List<Connector> connectors = new List<Connector>();

            if (sourced.HasValue)
            {
                if (sourced is true)
                {
                    foreach (var key in ConnectionPointVisuals.Keys)
                    {
                        var visual = ConnectionPointVisuals[key];
                        connectors.AddRange(visual.QueryConnectors(sourced));
                    }
                }
            }

            return connectors;
        }
        #endregion
    }
}
