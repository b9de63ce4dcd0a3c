/*
 * Holds the part number of a storage-class memory choice for one storage array. It resolves the
 * matching specifications from that array's SCM list. Changing the part number re-raises
 * Specifications and notifies the parent array through OnChanged; without a parent, both the
 * lookup and the notification are skipped.
 */
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.Model;
using System;
using System.ComponentModel;
using System.Linq;

namespace VallaNo.StoreServ
{
    [Serializable]
    public class SCMConfig : BindableBase
    {
        private StorageArray _parent;
        private string _partNumber;

        public SCMConfig()
        {
        }

        /// <summary>
        /// Stores the parent directly without raising any notification.
        /// </summary>
        public SCMConfig(StorageArray ParentStorageArray)
        {
            this._parent = ParentStorageArray;
        }

        /// <summary>
        /// Reattaches a copy made by Clone, which has no parent, so that Specifications can resolve
        /// again.
        /// </summary>
        public void SetParent(StorageArray parent)
        {
            this._parent = parent;
        }

        /// <summary>
        /// Copies only the part number. The copy has no parent, so assigning PartNumber here can
        /// only raise Specifications, and the copy's Specifications stays null until SetParent is
        /// called.
        /// </summary>
        public SCMConfig Clone()
        {
            SCMConfig scmConfig = new SCMConfig();
            scmConfig.PartNumber = PartNumber;
            return scmConfig;
        }

        public string PartNumber
        {
            get
            {
                return this._partNumber;
            }
            set
            {
                this.SetProperty<string>(ref this._partNumber, value, new Action(this.OnPartNumberChanged), "PartNumber");
            }
        }

        /// <summary>
        /// Returns null if the array, its specifications or its SCM list is missing. Otherwise it
        /// returns the first entry whose part number equals PartNumber, or null if none matches.
        /// </summary>
        public SCMSpecifications Specifications
        {
            get
            {
                StorageArray parent = this._parent;
                if (parent == null)
                    return null;
                StorageArraySpecifications specifications = parent.Specifications;
                if (specifications == null)
                    return null;
                System.Collections.Generic.List<SCMSpecifications> scm = specifications.SCM;
                if (scm == null)
                    return null;
                return scm.Where<SCMSpecifications>(x => x.PartNumber == this.PartNumber).FirstOrDefault<SCMSpecifications>();
            }
        }

        /// <summary>
        /// Specifications is raised first because it is derived from PartNumber. The array is then
        /// notified of an "SCMConfig" change only when a parent is set.
        /// </summary>
        private void OnPartNumberChanged()
        {
            this.RaisePropertyChanged("Specifications");
            StorageArray parent = this._parent;
            if (parent == null)
                return;
            parent.OnChanged(new PropertyChangedEventArgs("SCMConfig"));
        }
    }
}
