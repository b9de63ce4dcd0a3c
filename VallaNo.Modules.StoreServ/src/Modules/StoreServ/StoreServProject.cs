using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Models;
using VallaNo.StoreServ;

namespace VallaNo.Modules.StoreServ
{
    /// <summary>
    /// A project of StoreServ arrays, saved as one .ns file. The StoreServ and Merlin modules
    /// share it and each shows the arrays of its own brand.
    /// </summary>
    public class StoreServProject : IProject
    {
        public string Type { get; set; } = "3PAR";
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;
        public string Version { get; set; } = typeof(StoreServProject).Assembly.GetName().Version.ToString();

        public ObservableCollection<StorageArray> Configurations { get; set; } = new ObservableCollection<StorageArray>();

        public double DataReductionRatio { get; set; } = 1;

        public List<ApplicationDataset> ApplicationDatasets { get; set; } = new List<ApplicationDataset>();

        /// <summary>
        /// The prefix and the first number from the count of arrays up that no array is named yet.
        /// </summary>
        public string NewArrayName(string prefix)
        {
            int n = Configurations.Count + 1;
            while (Configurations.Any(x => x.Name == prefix + n)) n++;
            return prefix + n;
        }
    }
}
