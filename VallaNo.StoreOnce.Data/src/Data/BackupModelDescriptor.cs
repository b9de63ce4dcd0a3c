/*
 * Plain holder that ties a backup application and a target emulation to a list of retention scheme
 * models. Unlike the other types here, its setters assign fields directly and raise no change
 * notifications.
 */
using System.Collections.Generic;
using VallaNo.Data;


namespace VallaNo.StoreOnce.Data
{
    public class BackupModelDescriptor
    {
        /// <summary>
        /// Defaults to BackupExecutive. Emulation keeps its enum default.
        /// </summary>
        private BackupApplications _Application = BackupApplications.BackupExecutive;
        private TargetEmulation _Emulation;
        private List<DataRetentionSchemeModels> _Models;


        public BackupModelDescriptor()
        {
        }


        public BackupApplications Application {
            get => _Application;
            set {
                _Application = value;
            }
        }


        public TargetEmulation Emulation {
            get => _Emulation;
            set {
                _Emulation = value;
            }
        }


        /// <summary>
        /// Created empty on first read, with no setter, so callers add models to this same list.
        /// </summary>
        public List<DataRetentionSchemeModels> Models {
            get {
                if (_Models == null) {
                    _Models = new List<DataRetentionSchemeModels>();
                }

                return _Models;
            }
        }
    }
}
