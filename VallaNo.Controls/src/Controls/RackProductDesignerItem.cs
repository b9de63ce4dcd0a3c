using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Container for one rack item, with Edit and Remove buttons. The buttons run the owning
    /// designer's commands, passing this item's DataContext.
    /// </summary>
    public class RackProductDesignerItem : ContentControl
    {
        /// <summary>
        /// Register the AddButtonStyle property
        /// </summary>
        public static readonly DependencyProperty AddButtonStyleProperty = RegisterProperty<Style, RackProductDesignerItem>("AddButtonStyle", null);

        /// <summary>
        /// Register the EditButtonStyle property
        /// </summary>
        public static readonly DependencyProperty EditButtonStyleProperty = RegisterProperty<Style, RackProductDesignerItem>("EditButtonStyle", null);

        /// <summary>
        /// Register the RemoveButtonStyle property
        /// </summary>
        public static readonly DependencyProperty RemoveButtonStyleProperty = RegisterProperty<Style, RackProductDesignerItem>("RemoveButtonStyle", null);

        /// <summary>
        /// Register the VisibleCommands property.
        /// </summary>
        public static readonly DependencyProperty VisibleCommandsProperty = RegisterProperty<ItemCommandFlags, RackProductDesignerItem>("VisibleCommands", ItemCommandFlags.Add | ItemCommandFlags.Edit | ItemCommandFlags.Remove);


        /// <summary>
        /// The edit button
        /// </summary>
        private Button EditButton;

        /// <summary>
        /// The remove button
        /// </summary>
        private Button RemoveButton;

        /// <summary>
        /// The designer that owns this item
        /// </summary>
        internal RackProductDesigner ParentDesigner;
                
        /// <summary>
        /// Initializes a new instance of the <see cref="RackProductDesignerItem"/> class.
        /// </summary>
        public RackProductDesignerItem()
        {
            this.DefaultStyleKey = typeof(RackProductDesignerItem);
            // Enters the "Active" visual state once the item has loaded. The state's transitions
            // are defined by the item's template.
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnLoaded(Object sender, RoutedEventArgs e)
        {
            this.GoToState(true, "Active");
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
        /// Gets or sets the visible commands.
        /// </summary>
        /// <value>The visible commands.</value>
        public ItemCommandFlags VisibleCommands
        {
            get { return (ItemCommandFlags)this.GetValue(VisibleCommandsProperty); }
            set { this.SetValue(VisibleCommandsProperty, value); }
        }
        
        /// <summary>
        /// Called when the ApplyTemplate is called and can be used to end initialization logic
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Store parts
            this.EditButton = this.GetTemplateChild<Button>("EditButton", false);

            // Hook up events
            if (this.EditButton != null)
            {
                this.EditButton.Click += OnEditClicked;
            }

            this.RemoveButton = this.GetTemplateChild<Button>("RemoveButton", false);

            // Hook up events
            if (this.RemoveButton != null)
            {
                this.RemoveButton.Click += OnRemoveClicked;
            }

            // Applies the current flags to the buttons just found in the template. The
            // VisibleCommands value may have been set earlier, in PrepareContainerForItemOverride,
            // before the buttons existed.
            this.OnVisibleCommandsChanged(this.VisibleCommands, this.VisibleCommands);
        }

        /// <summary>
        /// Called when the edit button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnEditClicked(Object sender, RoutedEventArgs e)
        {
            // A click does nothing when the item was not created by a designer or no runnable
            // EditCommand has been set.
            if (this.ParentDesigner != null && this.ParentDesigner.EditCommand != null && this.ParentDesigner.EditCommand.CanExecute(this.DataContext))
            {
                this.ParentDesigner.EditCommand.Execute(this.DataContext);
            }
        }

        /// <summary>
        /// Called when the remove button is clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRemoveClicked(Object sender, RoutedEventArgs e)
        {
            if (this.ParentDesigner != null && this.ParentDesigner.RemoveCommand != null && this.ParentDesigner.RemoveCommand.CanExecute(this.DataContext))
            {
                // The item's DataContext identifies which entry RemoveCommand should remove.
                this.ParentDesigner.RemoveCommand.Execute(this.DataContext);
            }
        }

        /// <summary>
        /// Handles when a Dependency Property has been changed
        /// </summary>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == VisibleCommandsProperty)
            {
                this.OnVisibleCommandsChanged((ItemCommandFlags)e.OldValue, (ItemCommandFlags)e.NewValue);
            }
        }

        /// <summary>
        /// Called when visible commands are changed.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnVisibleCommandsChanged(ItemCommandFlags oldValue, ItemCommandFlags newValue)
        {
            if (this.EditButton != null)
            {
                // A flag counts as visible only when its bit is set. Flags given as 0 hide both
                // buttons.
                EditButton.Visibility = ControlUtility.BoolToVisibility((newValue & ItemCommandFlags.Edit) == ItemCommandFlags.Edit);
            }

            if (this.RemoveButton != null)
            {
                RemoveButton.Visibility = ControlUtility.BoolToVisibility((newValue & ItemCommandFlags.Remove) == ItemCommandFlags.Remove);
            }
        }
    }
}
