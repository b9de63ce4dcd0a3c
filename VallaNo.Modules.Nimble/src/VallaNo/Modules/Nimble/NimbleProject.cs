/*
 * Project document for Nimble designs, holding the storage array configurations, the application
 * datasets, the capacity requirements and the data-reduction settings on top of ProjectBase.
 */
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace VallaNo.Modules.Nimble
{
    public class NimbleProject : ProjectBase
    {
        /// <summary>
        /// Every collection and the capacity requirements start non-null, the date is the creation
        /// time and the data-reduction ratio starts at 2.
        /// </summary>
        public NimbleProject()
        {
            Date = DateTime.Now;
            // BindingList raises ListChanged on adds and removals, so bound views follow edits to
            // the configurations.
            Configurations = new BindingList<StorageArray>();
            ApplicationDatasets = new List<ApplicationDataset>();
            CapacityRequirements = new CapacityRequirements();
            DataReductionRatio = 2;
            Version = AppHelper.ApplicationVersion;
            Type = "Nimble";
        }

        public BindingList<StorageArray> Configurations { get; set; }

        public List<ApplicationDataset> ApplicationDatasets { get; set; }

        public double DataReductionRatio { get; set; }

        public bool IncludeThinP { get; set; }

        public CapacityRequirements CapacityRequirements { get; set; }
    }
}
