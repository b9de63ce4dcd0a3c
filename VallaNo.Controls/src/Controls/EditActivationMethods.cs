namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Describes the way in which an edit control becomes active and overlays static content.
    /// </summary>
    public enum EditActivationMethods
    {
        /// <summary>
        /// Edit control should be activated with a single left click.
        /// </summary>
        SingleClick,
        Click = SingleClick,

        /// <summary>
        /// Edit control should be activated with a single left click after a delay
        /// following another single left click.
        /// </summary>
        ClickAndLinger,

        /// <summary>
        /// Edit control should be activated with a double left click.
        /// </summary>
        DoubleClick
    }

}
