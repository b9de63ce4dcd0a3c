namespace VallaNo.Infrastructure
{
    using Prism.Interactivity;
    using Telerik.Windows.Controls;

    /// <summary>
    /// RadTreeViewCommandBehavior: provides the ability to respond
    /// to a Command when the RadTreeView SelectionChanged event fires.
    /// Executes the command with the selected
    /// navigation path
    /// </summary>
    public class RadTreeviewCommandBehavior : CommandBehaviorBase<RadTreeView>
    {
        public RadTreeviewCommandBehavior(RadTreeView tree)
            : base(tree)
        {
            tree.SelectionChanged += TreeActive_NodeChanged;
        }

        /// <summary>
        /// Private method bound to the RadTrewView's
        /// SelectionChanged  event that, when fired, 
        /// passes the selected navigation path, via, the SelectedItem
        /// </summary>
        void TreeActive_NodeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // When nothing is added, as when the selection is cleared, the previous
            // CommandParameter is kept and the command still runs with it.
            if (e.AddedItems.Count > 0)
            {
                var selectItem = e.AddedItems[0] as INavigationItem;

                // Only the first added item is used. An item that is not an INavigationItem sends
                // an empty path.
                this.CommandParameter = (selectItem != null) ? selectItem.NavigationPath : string.Empty;
            }
            this.ExecuteCommand(this.CommandParameter);
        }
    }
}
