/*
 * Application-wide Prism composite commands that other code can register child commands with, so
 * that one invocation of a shared command runs every registered child command.
 */
using Prism.Commands;

namespace VallaNo.Infrastructure
{
    public static class Commands
    {
        public static CompositeCommand NavigateCommand = new CompositeCommand();
        public static CompositeCommand AddToMRUCommand = new CompositeCommand();
        public static CompositeCommand RemoveFromMRUCommand = new CompositeCommand();
        public static CompositeCommand SaveSettingsCommand = new CompositeCommand();

        /// <summary>
        /// Passing true makes the composite monitor activity: Execute and CanExecute consider only
        /// the registered children whose IActiveAware state is active.
        /// </summary>
        public static CompositeCommand OpenCommand = new CompositeCommand(true);
        public static CompositeCommand SaveCommand = new CompositeCommand(true);
        public static CompositeCommand UndoCommand = new CompositeCommand(true);
        public static CompositeCommand RedoCommand = new CompositeCommand(true);
        public static CompositeCommand ToggleNumBaseCommand = new CompositeCommand(true);
        public static CompositeCommand KonamiCommand = new CompositeCommand();
    }
}
