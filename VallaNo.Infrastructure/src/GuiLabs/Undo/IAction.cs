namespace GuiLabs.Undo
{
    /// <summary>
    /// An action on an undoable piece of data.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// Executes the action.
        /// Modifies its target.
        /// </summary>
        void Execute();

        /// <summary>
        /// Reverses the execution of the action.
        /// Modifies its target.
        /// </summary>
        void UnExecute();

        /// <summary>
        /// Check whether the action can be executed.
        /// </summary>
        /// <returns>True, if the action can be executed.</returns>
        bool CanExecute();

        /// <summary>
        /// Check whether the action can be unexecuted.
        /// </summary>
        /// <returns>True, if the action can be unexecuted.</returns>
        bool CanUnExecute();

        /// <summary>
        /// Tries to update this action so that it includes another following action.
        /// </summary>
        /// <param name="followingAction"></param>
        /// <returns>
        /// True, if this action was modified to include the other action.
        /// False, if the actions could not be merged, and it is OK to add the other next.
        /// </returns>
        bool TryToMerge(IAction followingAction);

        /// <summary>
        /// Whether this action should be merged
        /// with the previous action in the ActionHistory, if possible.
        /// </summary>
        bool AllowToMergeWithPrevious { get; set; }
    }
}
