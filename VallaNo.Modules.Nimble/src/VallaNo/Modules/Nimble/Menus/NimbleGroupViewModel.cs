using Prism.Commands;
using Prism.Mvvm;
using VallaNo.Modules.Nimble.Views;

namespace VallaNo.Modules.Nimble.Menus
{
    /// <summary>
    /// The module's outlook bar group: opens the Nimble page.
    /// </summary>
    public class NimbleGroupViewModel : BindableBase
    {
        public NimbleGroupViewModel()
        {
            OpenCommand = new DelegateCommand(() => VallaNo.Infrastructure.Commands.NavigateCommand.Execute(typeof(DefaultView).FullName));
        }

        public string Title => "Nimble";

        public DelegateCommand OpenCommand { get; }
    }
}
