/*
 * Shape with a header that collapses and expands its content through a templated toggle button.
 * Toggling IsExpanded updates the button's tooltip and glyph, hides or shows the Presenter part,
 * swaps between an auto height and a saved explicit height, and lays out dependent visuals again.
 * While it is collapsed, connection origins move to the midpoints of the left and right edges.
 */
using VallaNo.Windows.Controls;
using VallaNo.Windows.Input;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls.Diagrams
{
    public class ExpanderShapeVisual : HeaderedShapeVisual, IMorphicVisual
    {
        private const string ARROW_DOWN = "6";
        private const string ARROW_UP = "5";

        /// <summary>
        /// Defaults to true, so shapes start expanded.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = Control.RegisterProperty<bool, ExpanderShapeVisual>(nameof(IsExpanded), true);

        #region Data Members

        private Button ExpandButton;
        private DelegateCommand ExpandCommand;
        private FrameworkElement Presenter;

        /// <summary>
        /// The last explicit Height captured on collapse; it stays NaN until then, meaning there is
        /// no height to restore.
        /// </summary>
        private double expandedHeight = Double.NaN;

        #endregion

        #region Constructors

        public ExpanderShapeVisual()
        {
            DefaultStyleKey = typeof(ExpanderShapeVisual);
        }


        #endregion

        #region Properties

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        #endregion

        #region Overrides

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsExpandedProperty)
            {
                OnIsExpandedChanged((bool)e.OldValue, (bool)e.NewValue);
                return;
            }
        }

        protected virtual void OnIsExpandedChanged(bool oldValue, bool newValue)
        {
            if (ExpandButton != null)
            {
                // The tooltip names the action a click would perform: Collapse while expanded,
                // Expand while collapsed.
                ToolTipService.SetToolTip(ExpandButton, newValue ? FrameworkResources.Collapse : FrameworkResources.Expand);
                ExpandButton.Content = new TextBlock()
                {
                    Text = newValue ? ARROW_UP : ARROW_DOWN,
                    FontFamily = new FontFamily("Webdings"),
                };
            }

            // Collapsing saves an explicit Height and sets NaN so the shape sizes to its content,
            // and expanding restores the saved value. Example: Height 120 collapses to auto, then
            // expanding sets 120 again. If Height is already NaN at collapse, any earlier saved
            // value is kept.
            if (!newValue)
            {
                if (!Double.IsNaN(Height))
                {
                    expandedHeight = Height;
                }
                Height = Double.NaN;
            }
            else if (!Double.IsNaN(expandedHeight))
            {
                Height = expandedHeight;
            }

            if (Presenter != null)
            {
                Presenter.Visibility = ControlUtility.BoolToVisibility(newValue);
            }

            // Re-applies the current position and forces an arrange so dependent visuals follow
            // the new size.
            MoveTo(X, Y);
            InvalidateArrange();
            LayoutDependentVisuals(ActualSize);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The command is recreated on every template application, and the new button is bound
            // to it.
            ExpandCommand = new DelegateCommand(OnToggleExpand);

            ExpandButton = this.GetTemplateChild<Button>("ExpandButton", false);
            if (ExpandButton != null)
            {
                ExpandButton.Command = ExpandCommand;
            }

            Presenter = this.GetTemplateChild<FrameworkElement>("Presenter", false);

            // Property callbacks fire only on changes, so this replays the current state onto the
            // freshly found template parts.
            OnIsExpandedChanged(!IsExpanded, IsExpanded);
        }

        #endregion

        #region Implementation

        private void OnToggleExpand(object context)
        {
            IsExpanded = !IsExpanded;
        }

        #endregion

        #region IMorphicVisual

        /// <summary>
        /// Returns null while expanded, leaving the default origin. When collapsed, Source and Omni
        /// points attach at the left edge midpoint and all others at the right. Example: X 100, Y
        /// 50 and a 200×40 size give (100, 70) for a source and (300, 70) for a receptor.
        /// </summary>
        public Point? GetConnectionOrigin(ConnectionPoint point)
        {        
            // If we're narrowed, let's connect on the side
            if( IsExpanded)
            {
                return default;
            }

            if ((point.Kind == ConnectionPointKinds.Source) || (point.Kind == ConnectionPointKinds.Omni))
            {
                return new Point(X, Y + ActualHeight / 2);
            }

            return new Point(X + ActualWidth, Y + ActualHeight / 2);

        }

        #endregion
    }
}
