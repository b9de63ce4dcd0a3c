/*
 * Holds a support service choice for a StorageArray: service type, term in years and the DMR flag.
 * Each property setter refreshes Name and calls Parent.OnServicesConfigurationChanged, while Set
 * writes all three fields with no notification. Name comes from the ProfServiceType member that
 * matches ServiceType.
 */
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Mvvm;
using System;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
    public class Service : BindableBase
    {
        [JsonIgnore]
        public StorageArray Parent { get; set; }

        private bool dmr = false;

        public Service(StorageArray parent)
        {
            this.Parent = parent;
            
        }
        public string Name
        {
            get
            {
                return this.GetDisplayName();
            }
        }

        private int years = 3;
        public int Years
        {
            get { return this.years; }
            set { SetProperty(ref years, value, OnServicesConfigurationChanged); }
        }

        public bool DMR
        {
            get { return this.dmr; }
            set { SetProperty(ref dmr, value, OnServicesConfigurationChanged); }
        }

        private int serviceType = 1;

        public int ServiceType
        {
            get { return this.serviceType; }
            set { SetProperty(ref serviceType, value, OnServicesConfigurationChanged); }
        }

        private void OnServicesConfigurationChanged()
        {
            RaisePropertyChanged("Name");
            if (Parent != null)
                Parent.OnServicesConfigurationChanged();
        }

        /// <summary>
        /// Casts ServiceType to ProfServiceType and returns the member's Display attribute Name
        /// when present and non-empty, otherwise the member name. An int with no matching member
        /// has no field, so its number comes back as text.
        /// </summary>
        private string GetDisplayName()
        {
            ProfServiceType prof = (ProfServiceType)ServiceType;
            var fieldInfo = prof.GetType().GetField(prof.ToString());
            if (fieldInfo != null)
            {
                var attribute = ((System.ComponentModel.DataAnnotations.DisplayAttribute[])fieldInfo.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false));
                if (attribute.Length == 0)
                    return prof.ToString();

                if (string.IsNullOrEmpty(attribute[0].Name))
                    return prof.ToString();


                return attribute[0].Name;
            }
            return prof.ToString();
        }

        /// <summary>
        /// Writes the backing fields directly, so neither bindings nor Parent learn of the change.
        /// </summary>
        public void Set(int Type, int Years, bool DMR)
        {
            this.serviceType = Type;
            this.years = Years;
            this.dmr = DMR;
        }
    }
}
