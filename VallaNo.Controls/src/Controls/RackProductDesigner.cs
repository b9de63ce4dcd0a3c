using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Vertical list of product items drawn inside a frame that has a bevelled depth edge on one
    /// side. It relays button styles, visible commands and the item template down to each item
    /// container. The template parts CorePanel, DepthPath and AddButton are all optional.
    /// </summary>
    public class RackProductDesigner : ItemsControl<RackProductDesignerItem>
    {
        /// <summary>
        /// Register the AddButtonStyle property
        /// </summary>
        public static readonly DependencyProperty AddButtonStyleProperty = RegisterProperty<Style, RackProductDesigner>("AddButtonStyle", null);

        /// <summary>
        /// Register the EditButtonStyle property
        /// </summary>
        public static readonly DependencyProperty EditButtonStyleProperty = RegisterProperty<Style, RackProductDesigner>("EditButtonStyle", null);

        /// <summary>
        /// Register the RemoveButtonStyle property
        /// </summary>
        public static readonly DependencyProperty RemoveButtonStyleProperty = RegisterProperty<Style, RackProductDesigner>("RemoveButtonStyle", null);

        /// <summary>
        /// Register the AddCommandProperty.
        /// </summary>
        public static readonly DependencyProperty AddCommandProperty = RegisterProperty<ICommand, RackProductDesigner>("AddCommand", null);

        /// <summary>
        /// Register the EditCommandProperty.
        /// </summary>
        public static readonly DependencyProperty EditCommandProperty = RegisterProperty<ICommand, RackProductDesigner>("EditCommand", null);

        /// <summary>
        /// Register the RemoveCommandProperty.
        /// </summary>
        public static readonly DependencyProperty RemoveCommandProperty = RegisterProperty<ICommand, RackProductDesigner>("RemoveCommand", null);

        /// <summary>
        /// Register the FrameDepth property.
        /// </summary>
        public static readonly DependencyProperty FrameDepthProperty = RegisterProperty<Double, RackProductDesigner>("FrameDepth", 32.0);

        /// <summary>
        /// Register the FrameDepthEnabled property.
        /// </summary>
        public static readonly DependencyProperty FrameDepthEnabledProperty = RegisterProperty<Boolean, RackProductDesigner>("FrameDepthEnabled", true);

        /// <summary>
        /// Register the FrameDepthStyle property.
        /// </summary>
        public static readonly DependencyProperty FrameDepthStyleProperty = RegisterProperty<Style, RackProductDesigner>("FrameDepthStyle", null);

        /// <summary>
        /// Register the FrameDepthBackground property.
        /// </summary>
        public static readonly DependencyProperty FrameDepthBackgroundProperty = RegisterProperty<Brush, RackProductDesigner>("FrameDepthBackground", new SolidColorBrush(Colors.DarkGray));

        /// <summary>
        /// Register the FrameDepthBorderBrush property.
        /// </summary>
        public static readonly DependencyProperty FrameDepthBorderBrushProperty = RegisterProperty<Brush, RackProductDesigner>("FrameDepthBorderBrush", new SolidColorBrush(Colors.Black));

        /// <summary>
        /// Register the FrameDepthAlignment property.
        /// </summary>
        public static readonly DependencyProperty FrameDepthAlignmentProperty = RegisterProperty<AbsoluteHorizontalAlignment, RackProductDesigner>("FrameDepthAlignment", AbsoluteHorizontalAlignment.Right);

        /// <summary>
        /// Register the Header property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = RegisterProperty<Object, RackProductDesigner>("Header", null);

        /// <summary>
        /// Register the HeaderTemplate property.
        /// </summary>
        public static readonly DependencyProperty HeaderTemplateProperty = RegisterProperty<DataTemplate, RackProductDesigner>("HeaderTemplate", null);

        /// <summary>
        /// Register the AddContent property.
        /// </summary>
        public static readonly DependencyProperty AddContentProperty = RegisterProperty<Object, RackProductDesigner>("AddContent", null);

        /// <summary>
        /// Register the AddContentTemplate property.
        /// </summary>
        public static readonly DependencyProperty AddContentTemplateProperty = RegisterProperty<DataTemplate, RackProductDesigner>("AddContentTemplate", null);

        /// <summary>
        /// Register the VisibleCommands property.
        /// </summary>
        public static readonly DependencyProperty VisibleCommandsProperty = RegisterProperty<ItemCommandFlags, RackProductDesigner>("VisibleCommands", ItemCommandFlags.Add | ItemCommandFlags.Edit | ItemCommandFlags.Remove);
               
        /// <summary>
        /// The core panel
        /// </summary>
        private StackPanel CorePanel;

        /// <summary>
        /// The depth path
        /// </summary>
        private System.Windows.Shapes.Path DepthPath;

        /// <summary>
        /// The add button
        /// </summary>
        private Button AddButton;

        /// <summary>
        /// Initializes a new instance of the <see cref="RackProductDesigner"/> class.
        /// </summary>
        public RackProductDesigner()
        {
            this.DefaultStyleKey = typeof(RackProductDesigner);
        }

        /// <summary>
        /// Gets or sets the add button style.
        /// </summary>
        /// <value>The add button style.</value>
        public Style AddButtonStyle
        {
            get { return (Style)this.GetValue(AddButtonStyleProperty); }
            set { this.SetValue(AddButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the edit button style.
        /// </summary>
        /// <value>The edit button style.</value>
        public Style EditButtonStyle
        {
            get { return (Style)this.GetValue(EditButtonStyleProperty); }
            set { this.SetValue(EditButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the remove button style.
        /// </summary>
        /// <value>The remove button style.</value>
        public Style RemoveButtonStyle
        {
            get { return (Style)this.GetValue(RemoveButtonStyleProperty); }
            set { this.SetValue(RemoveButtonStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        /// <value>The add command.</value>
        public ICommand AddCommand
        {
            get { return (ICommand)this.GetValue(AddCommandProperty); }
            set { this.SetValue(AddCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the edit command.
        /// </summary>
        /// <value>The edit command.</value>
        public ICommand EditCommand
        {
            get { return (ICommand)this.GetValue(EditCommandProperty); }
            set { this.SetValue(EditCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the remove command.
        /// </summary>
        /// <value>The remove command.</value>
        public ICommand RemoveCommand
        {
            get { return (ICommand)this.GetValue(RemoveCommandProperty); }
            set { this.SetValue(RemoveCommandProperty, value); }
        }

        /// <summary>
        /// Gets or sets the frame depth.
        /// </summary>
        /// <value>The frame depth.</value>
        public Double FrameDepth
        {
            get { return (Double)this.GetValue(FrameDepthProperty); }
            // Only assignments made through this property setter are clamped to the 8–64 range.
            // Values that arrive through bindings, styles or SetValue bypass the clamp.
            set { this.SetValue(FrameDepthProperty, Math.Max(8, Math.Min(64, value))); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [frame depth enabled].
        /// </summary>
        /// <value><c>true</c> if [frame depth enabled]; otherwise, <c>false</c>.</value>
        public Boolean FrameDepthEnabled
        {
            get { return (Boolean)this.GetValue(FrameDepthEnabledProperty); }
            set { this.SetValue(FrameDepthEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the frame depth style.
        /// </summary>
        /// <value>The frame depth style.</value>
        public Style FrameDepthStyle
        {
            get { return (Style)this.GetValue(FrameDepthStyleProperty); }
            set { this.SetValue(FrameDepthStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the frame depth background.
        /// </summary>
        /// <value>The frame depth background.</value>
        public Brush FrameDepthBackground
        {
            get { return (Brush)this.GetValue(FrameDepthBackgroundProperty); }
            set { this.SetValue(FrameDepthBackgroundProperty, value); }
        }

        /// <summary>
        /// Gets or sets the frame depth border brush.
        /// </summary>
        /// <value>The frame depth border brush.</value>
        public Brush FrameDepthBorderBrush
        {
            get { return (Brush)this.GetValue(FrameDepthBorderBrushProperty); }
            set { this.SetValue(FrameDepthBorderBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the frame depth horizontal alignment.
        /// </summary>
        /// <value>The frame depth horizontal alignment.</value>
        public AbsoluteHorizontalAlignment FrameDepthAlignment
        {
            get { return (AbsoluteHorizontalAlignment)this.GetValue(FrameDepthAlignmentProperty); }
            set { this.SetValue(FrameDepthAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        /// <value>The header.</value>
        public Object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// Gets or sets the header template.
        /// </summary>
        /// <value>The header template.</value>
        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)this.GetValue(HeaderTemplateProperty); }
            set { this.SetValue(HeaderTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the add content.
        /// </summary>
        /// <value>The add content.</value>
        public Object AddContent
        {
            get { return this.GetValue(AddContentProperty); }
            set { this.SetValue(AddContentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the add content template.
        /// </summary>
        /// <value>The add content template.</value>
        public DataTemplate AddContentTemplate
        {
            get { return (DataTemplate)this.GetValue(AddContentTemplateProperty); }
            set { this.SetValue(AddContentTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the visible commands.
        /// </summary>
        /// <value>The visible commands.</value>
        public ItemCommandFlags VisibleCommands
        {
            get { return (ItemCommandFlags)this.GetValue(VisibleCommandsProperty); }
            set { this.SetValue(VisibleCommandsProperty, value); }
        }

        /// <summary>
        /// Handles when a Dependency Property has been changed
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == AddButtonStyleProperty)
            {
                // Style changes are pushed to containers that already exist. New containers
                // receive the current style in PrepareContainerForItemOverride.
                foreach (var item in this.VisualItems)
                {
                    item.AddButtonStyle = (Style)e.NewValue;
                }                
            }
            else if (e.Property == EditButtonStyleProperty)
            {
                foreach (var item in this.VisualItems)
                {
                    item.EditButtonStyle = (Style)e.NewValue;
                }
            }
            else if (e.Property == RemoveButtonStyleProperty)
            {
                foreach (var item in this.VisualItems)
                {
                    item.RemoveButtonStyle = (Style)e.NewValue;
                }
            }
            else if (e.Property == FrameDepthEnabledProperty || e.Property == FrameDepthProperty ||
                e.Property == FrameDepthBackgroundProperty || e.Property == FrameDepthBorderBrushProperty)
            {
                // Any change to the size or brush of the depth edge rebuilds both the panel margin
                // and the outline geometry.
                this.InvalidateFrameDepth();
            }
            else if (e.Property == VisibleCommandsProperty)
            {
                this.OnVisibleCommandsChanged((ItemCommandFlags)e.OldValue, (ItemCommandFlags)e.NewValue);
            }
            else if (e.Property == FrameDepthAlignmentProperty)
            {
                this.OnFrameDepthAlignmentChanged((AbsoluteHorizontalAlignment)e.OldValue, (AbsoluteHorizontalAlignment)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the frame depth alignment has changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnFrameDepthAlignmentChanged(AbsoluteHorizontalAlignment oldValue, AbsoluteHorizontalAlignment newValue)
        {
            this.InvalidateFrameDepth();
        }

        /// <summary>
        /// Sets the size of the Frame Depth.
        /// </summary>
        protected virtual void InvalidateFrameDepth()
        {
            // Indents the panel by FrameDepth on the aligned side only, leaving room for the
            // bevel. For example, Right alignment with a depth of 32 gives a margin of (0, 0, 32,
            // 0).
            if (this.CorePanel != null)
            {
                // Any alignment other than Left or Right gives no indent on either side.
                var left = this.FrameDepthAlignment == AbsoluteHorizontalAlignment.Left ? this.FrameDepth : 0;
                var right = this.FrameDepthAlignment == AbsoluteHorizontalAlignment.Right ? this.FrameDepth : 0;

                // Turning FrameDepthEnabled off removes the indent on both sides.
                this.CorePanel.Margin = this.FrameDepthEnabled ? new Thickness(left, 0, right, 0) : new Thickness(0);                
            }

            // The path is rebuilt even when CorePanel is null, but ComputeDepthPath returns early
            // in that case.
            this.ComputeDepthPath();
        }

        /// <summary>
        /// Called when the size of this component is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);

            // The outline depends on ActualWidth, so it has to be rebuilt whenever the control is
            // resized.
            this.ComputeDepthPath();
        }

        /// <summary>
        /// Computes the depth path.
        /// </summary>
        protected virtual void ComputeDepthPath()
        {
            // Draws a closed outline the width of the control and the height of CorePanel, with
            // one end bevelled over FrameDepth.
            if (this.DepthPath != null && this.CorePanel != null)
            {
                this.DepthPath.Visibility = ControlUtility.BoolToVisibility(this.FrameDepthEnabled);
                this.DepthPath.Fill = this.FrameDepthBackground;
                this.DepthPath.Stroke = this.FrameDepthBorderBrush;

                var geometry = new PathGeometry();
                var figure = new PathFigure();
                geometry.Figures.Add(figure);

                // The bevel cuts an eighth of the panel height at the top and the bottom. For a
                // 200-pixel panel, slicePoint is 200 / 2 * 0.25 = 25.
                var slicePoint = this.CorePanel.ActualHeight / 2 * 0.25;

                // Every alignment other than Right, including any non-Left value, draws the bevel
                // on the left edge.
                if (this.FrameDepthAlignment == AbsoluteHorizontalAlignment.Right)
                {
                    figure.StartPoint = new Point(0, 0);                    
                    // The bevel starts FrameDepth in from the right edge and slants out to meet
                    // the edge at slicePoint.
                    figure.Segments.Add(new LineSegment(new Point(this.ActualWidth - this.FrameDepth, 0), true));
                    figure.Segments.Add(new LineSegment(new Point(this.ActualWidth, slicePoint), true));
                    figure.Segments.Add(new LineSegment(new Point(this.ActualWidth, this.CorePanel.ActualHeight - slicePoint), true));
                    figure.Segments.Add(new LineSegment(new Point(this.ActualWidth - this.FrameDepth, this.CorePanel.ActualHeight), true));                    
                    figure.Segments.Add(new LineSegment(new Point(0, this.CorePanel.ActualHeight), true));
                    figure.Segments.Add(new LineSegment(new Point(0, 0), true));
                }
                else
                {
                    figure.StartPoint = new Point(this.ActualWidth, 0);
                    figure.Segments.Add(new LineSegment(new Point(this.FrameDepth, 0), true));
                    figure.Segments.Add(new LineSegment(new Point(0, slicePoint), true));
                    figure.Segments.Add(new LineSegment(new Point(0, this.CorePanel.ActualHeight - slicePoint), true));
                    figure.Segments.Add(new LineSegment(new Point(this.FrameDepth, this.CorePanel.ActualHeight), true));                    
                    figure.Segments.Add(new LineSegment(new Point(this.ActualWidth, this.CorePanel.ActualHeight), true));
                    figure.Segments.Add(new LineSegment(new Point(this.ActualWidth, 0), true));
                }

                // Setting the geometry last means the path is only replaced once the figure is
                // complete.
                this.DepthPath.Data = geometry;
            }
        }

        /// <summary>
        /// Is invoked before an item is prepared for the target element template.
        /// </summary>
        /// <param name="element">The DependencyObject element.</param>
        /// <param name="item">The Item.</param>
        protected override void PrepareContainerForItemOverride(DependencyObject element, Object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            // Only RackProductDesignerItem containers receive the parent reference and settings.
            // ParentDesigner is what lets an item reach EditCommand and RemoveCommand.
            if (element is RackProductDesignerItem)
            {
                var container = (RackProductDesignerItem)element;
                
                container.ParentDesigner = this;
                container.AddButtonStyle = this.AddButtonStyle;
                container.EditButtonStyle = this.EditButtonStyle;
                container.RemoveButtonStyle = this.RemoveButtonStyle;
                container.VisibleCommands = this.VisibleCommands;
                // The designer's ItemTemplate is copied onto the container, so each item renders
                // its data with that template.
                container.ContentTemplate = this.ItemTemplate;
            }
        }

        /// <summary>
        /// Called when the ApplyTemplate is called and can be used to end initialization logic
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Store parts
            this.CorePanel = this.GetTemplateChild<System.Windows.Controls.StackPanel>("CorePanel", false);
            this.DepthPath = this.GetTemplateChild<System.Windows.Shapes.Path>("DepthPath", false);
            // The Click handler on AddButton is added each time the template is applied.
            this.AddButton = this.GetTemplateChild<Button>("AddButton", false);

            // Hook up events
            if (this.AddButton != null)
            {
                this.AddButton.Click += OnAddItem;
            }

            // Passing the current value as both old and new applies visibility to parts found in
            // the template just loaded.
            this.OnVisibleCommandsChanged(this.VisibleCommands, this.VisibleCommands);
            // Without this call, the margin and outline would stay unset until a frame property
            // changed or the control was resized.
            this.InvalidateFrameDepth();
        }

        /// <summary>
        /// Called when add item is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnAddItem(Object sender, RoutedEventArgs e)
        {
            // The designer's own DataContext, not any single item, is passed as the parameter to
            // AddCommand.
            if (this.AddCommand != null && this.AddCommand.CanExecute(this.DataContext))
            {
                this.AddCommand.Execute(this.DataContext);
            }
        }

        /// <summary>
        /// Called when visible commands are changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnVisibleCommandsChanged(ItemCommandFlags oldValue, ItemCommandFlags newValue)
        {
            if (this.AddButton != null)
            {
                // The designer hides only its own Add button. Each item decides the visibility of
                // its Edit and Remove buttons from the same flags.
                AddButton.Visibility = ControlUtility.BoolToVisibility((newValue & ItemCommandFlags.Add) == ItemCommandFlags.Add);
            }

            foreach (var item in this.VisualItems)
            {
                item.VisibleCommands = newValue;
            }
        }
    }
}
