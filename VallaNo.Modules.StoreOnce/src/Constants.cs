/*
 * Holds two string constants for this module's view models; because they are const, their values
 * are compiled into every assembly that uses them.
 */
using System.Windows.Controls;
using VallaNo.Configuration;
using VallaNo.Data;
using VallaNo.IO;
using VallaNo.Infrastructure.Media;
using VallaNo.StoreOnce.Configuration;
using VallaNo.StoreOnce.Data;
using VallaNo.Windows.Input;
using Prism.Ioc;
using VallaNo.Infrastructure;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public sealed class Constants
    {
        public const string STOREONCE                       = "StoreOnce";

        public const string LAST_NPP_IMPORT_PATH            = "LastNinjaProtectedImportPath";
    }
}
