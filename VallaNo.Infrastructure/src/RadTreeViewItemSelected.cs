/*
 * Lets XAML bind a command to a RadTreeView. Setting the attached Command property makes one
 * RadTreeviewCommandBehavior per tree, keeps it in a private attached property, and hands it the
 * command. Later changes to the binding only replace the behavior's command, so the tree never
 * gets a second behavior.
 */
namespace VallaNo.Infrastructure
{
    using System.Windows;
    using System.Windows.Input;
    using Telerik.Windows.Controls;

    /// <summary>
    /// Attached Command for a RadTreeView: runs the command with the navigation path of the item
    /// selected, through a RadTreeviewCommandBehavior kept on the tree.
    /// Usage xml: telerik:RadTreeView Infrastructure:RadTreeViewItemSelected.Command="{Binding NavigateCommand}"
    /// </summary>
    public static class RadTreeViewItemSelected
    {
        /// <summary>
        /// Private attached property that serves only as a per-tree cache for the behavior.
        /// </summary>
        private static readonly DependencyProperty SelectedCommandBehaviorProperty =
            DependencyProperty.RegisterAttached("SelectedCommandBehavior", typeof(RadTreeviewCommandBehavior), typeof(RadTreeViewItemSelected), null);

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(RadTreeViewItemSelected),
                new PropertyMetadata((d, e) => { if (d is RadTreeView tree) GetOrCreateBehavior(tree).Command = e.NewValue as ICommand; }));

        public static ICommand GetCommand(RadTreeView tree) => tree.GetValue(CommandProperty) as ICommand;

        public static void SetCommand(RadTreeView tree, ICommand command) => tree.SetValue(CommandProperty, command);

        private static RadTreeviewCommandBehavior GetOrCreateBehavior(RadTreeView tree)
        {
            var behavior = tree.GetValue(SelectedCommandBehaviorProperty) as RadTreeviewCommandBehavior;
            // The behavior is created on the first change of Command and stays referenced from the
            // tree through the attached property.
            if (behavior == null)
            {
                behavior = new RadTreeviewCommandBehavior(tree);
                tree.SetValue(SelectedCommandBehaviorProperty, behavior);
            }
            return behavior;
        }
    }
}
