/*
 * The container for one ConnectorList row. It carries an Id and a template part named "Source"
 * that serves as the row's connection point. Id changes and the parent visual are pushed onto that
 * point so it stays matched to its row. A press on the row selects it through the list; a press on
 * the point is handed to the list instead. A drag started away from the point, beyond the system
 * drag distance on both axes, begins a move of the list's selected data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaNo.Windows.Controls.Diagrams
{
    #region ConnectorListItem

    public class ConnectorListItem : ContentControl
    {
        /// <summary>
        /// Press position relative to the root, compared against in OnMouseMove to decide whether a
        /// drag has started.
        /// </summary>
        private Point ptMouseDown;

        #region Dependency properties

        /// <summary>
        /// The registered default GUID is shared by all rows, but the constructor gives each
        /// instance its own new GUID.
        /// </summary>
        public static readonly DependencyProperty IdProperty = ContentControl.RegisterProperty<string, ConnectorListItem>("Id", Guid.NewGuid().ToString());
        public static readonly DependencyProperty IsSelectedProperty = ContentControl.RegisterProperty<bool, ConnectorListItem>("IsSelected", false);

        #endregion
        #region Creation

        public ConnectorListItem()
        {
            this.DefaultStyleKey = typeof(ConnectorListItem);
            this.Id = Guid.NewGuid().ToString();
        }

        #endregion
        #region Object model

        #region Abstrackt

        private DiagramVisual _ParentVisual;
        /// <summary>
        /// A changed value is forwarded to Source so the connection point belongs to the same
        /// visual as the row. An unchanged value is ignored.
        /// </summary>
        internal DiagramVisual ParentVisual
        {
            get
            {
                return this._ParentVisual;
            }
            set
            {
                if (value != _ParentVisual)
                {
                    _ParentVisual = value;

                    if (this.Source != null)
                    {
                        this.Source.ParentVisual = value;
                    }
                }
            }
        }
        internal ConnectorList ParentList
        {
            get;
            set;
        }

        /// <summary>
        /// Assigned only in OnApplyTemplate. It is null until the template is applied, or if the
        /// template has no "Source" part.
        /// </summary>
        public ConnectionPoint Source
        {
            get;
            protected set;
        }

        #endregion
        #region Dependency properties

        public string Id
        {
            get
            {
                return (string)this.GetValue(ConnectorListItem.IdProperty);
            }
            set
            {
                this.SetValue(ConnectorListItem.IdProperty, value);
            }
        }
        public bool IsSelected
        {
            get
            {
                return (bool)this.GetValue(ConnectorListItem.IsSelectedProperty);
            }
            set
            {
                this.SetValue(ConnectorListItem.IsSelectedProperty, value);
            }
        }

        #endregion

        #endregion
        #region Event management

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == ConnectorListItem.IdProperty)
            {
                OnIdChanged((string)e.OldValue, (string)e.NewValue);
            }
            else if (e.Property == ConnectorListItem.IsSelectedProperty)
            {
                OnIsSelectedChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        /// <summary>
        /// Keeps Source.Id equal to the row's Id once the template has been applied.
        /// </summary>
        protected virtual void OnIdChanged(string oldValue, string newValue)
        {
            if (this.Source != null)
            {
                this.Source.Id = newValue;
            }
        }
        /// <summary>
        /// Switches between the Selected and Unselected visual states.
        /// </summary>
        protected virtual void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            this.GoToState(newValue ? "Selected" : "Unselected");
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.Source = this.GetTemplateChild<ConnectionPoint>("Source");

            if (this.Source != null)
            {
                // Expects ParentList to be set already, which the list does while preparing the
                // container. The point takes the row's current Id and the list's parent visual.
                this.Source.Id = this.Id;
                this.Source.ParentVisual = this.ParentList.ParentVisual;
                this.Source.MouseLeftButtonDown += OnSourcePointLeftMouseDown;
            }
        }

        void OnSourcePointLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ParentList != null)
            {
                // Marking the event handled keeps the press from also acting as an ordinary row
                // press, and the list passes it to the view.
                e.Handled = true;
                this.ParentList.OnSourceMouseDown(this.Source, e);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            this.GoToState("MouseOver");
        }
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            this.GoToState("Normal");
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // GetPosition(null) gives the position relative to the root, the same reference used
            // in OnMouseMove.
            ptMouseDown = e.GetPosition(null);

            if (this.ParentList != null)
            {
                // The list reads the Ctrl and Shift keys to decide whether to replace, add to, or
                // extend the selection.
                this.ParentList.InternalSelectItem(this, e);
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // No list drag starts while HitTestVisual reports the pointer on the Source point.
                if (!ControlUtility.HitTestVisual(this.Source, e, 8))
                {
                    Point mousePos = e.GetPosition(null);

                    // Both axes must pass their minimum drag distance. For example, with both
                    // minima at 4, a move of 10 right and 0 down starts no drag.
                    if (System.Math.Abs(mousePos.X - ptMouseDown.X) > SystemParameters.MinimumHorizontalDragDistance)
                    {
                        if (System.Math.Abs(mousePos.Y - ptMouseDown.Y) > SystemParameters.MinimumVerticalDragDistance)
                        {
                            if (this.ParentList != null)
                            {
                                // A presenter with the row's content and template is handed to
                                // BeginDrag along with the data.
                                ContentPresenter presenter = new ContentPresenter();

                                presenter.Content = this.Content;
                                presenter.ContentTemplate = this.ContentTemplate;
                                
                                // Drags the list's SelectedItems when there are any, otherwise its
                                // single SelectedItem. With neither set, no drag starts.
                                if (this.ParentList.SelectedItems != null && this.ParentList.SelectedItems.Count > 0)
                                {
                                    VallaNo.Windows.Behaviors.DragOps.BeginDrag(
                                        this.ParentList,
                                        this.ParentList.SelectedItems,
                                        string.Empty,
                                        DragDropEffects.Move,
                                        presenter);
                                }
                                else if (this.ParentList.SelectedItem != null)
                                {
                                    VallaNo.Windows.Behaviors.DragOps.BeginDrag(
                                        this.ParentList,
                                        this.ParentList.SelectedItem,
                                        string.Empty,
                                        DragDropEffects.Move,
                                        presenter);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }

    #endregion

}
