/*
 * Adds no members of its own: all its behavior comes from ScenarioCommonViewModel, and the
 * constructor only hands the message box service to that base.
 */
using Microsoft.Win32;
using VallaNo.Infrastructure;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Controls;
using VallaNo.StoreOnce.Data;
using VallaNo.Windows;
using VallaNo.Windows.Data;
using VallaNo.Windows.Input;
using Prism.Commands;
using VallaNo.Infrastructure;
using VallaNo.IO;
using VallaNo.Modules.StoreOnce.Properties;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class ImportJobsViewModel : ScenarioCommonViewModel
    {
        public ImportJobsViewModel(IMessageBoxService messageBoxService) : base(messageBoxService) { }
    }
}
