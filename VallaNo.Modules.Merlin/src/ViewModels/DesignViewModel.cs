/*
 * Holds fixed sample values for a design view: a default name, two disk groups with the first
 * preselected, and network-port and donut-chart lists built on first read and then cached.
 * Properties with setters raise change notifications through SetProperty. The two cached lists
 * have no setter and keep the same instance. DiskGroup is a plain data holder with eight drives by
 * default.
 */
using VallaNo.Modules.StoreServ.Models;
using VallaNo.StoreServ;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VallaNo.Modules.Merlin.ViewModels
{
    public class DesignViewModel : BindableBase
    {
        private string _name = "MyName";
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private string _description;
        public string Description
        {
            get { return this._description; }
            set { SetProperty(ref this._description, value); }
        }

   
        private string _serviceProcessor;
        public string ServiceProcessor
        {
            get { return this._serviceProcessor; }
            set { SetProperty(ref this._serviceProcessor, value); }
        }

        ObservableCollection<DiskGroup> diskgroups;
        public ObservableCollection<DiskGroup> DiskGroups
        {
            get { return this.diskgroups; }
            set {  SetProperty(ref this.diskgroups, value); }
        }

        DiskGroup selectedDiskGroup;
        public DiskGroup SelectedDiskGroup
        {
            get { return this.selectedDiskGroup; }
            set { SetProperty(ref this.selectedDiskGroup, value); }
        }

        List<NetworkItem> _summaryList;
        public List<NetworkItem> SummaryList
        {
            get {
                // Built once on first get; every later read returns the same list, so changes made
                // to it persist.
                if (_summaryList == null)
                {
                    _summaryList = new List<NetworkItem>() {
                    new NetworkItem() { Name = "16Gb FC", MaxPorts = 12 },
                    new NetworkItem() { Name = "32Gb FC", MaxPorts = 4 },
                    new NetworkItem() { Name = "10Gb E", MaxPorts = 8 }
                    };
                }
                return _summaryList;
            }
        }

        private ObservableCollection<MyChartData> _DonutSampleData;

        public ObservableCollection<MyChartData> DonutSampleData
        {
            get
            {
                // Same lazy pattern as SummaryList; the four sample values add up to 100.
                if (_DonutSampleData == null)
                {
                    _DonutSampleData = new ObservableCollection<MyChartData> {
                        new MyChartData { Label = "Raid Overhead", Value = 30 },
                        new MyChartData { Label = "System", Value = 3 },
                        new MyChartData { Label = "Spare", Value = 10 },
                        new MyChartData { Label = "Usable", Value = 57 }
                    };
                }
                return _DonutSampleData;
            }
        }

        public DesignViewModel()
        {
            DiskGroups = new ObservableCollection<DiskGroup>
            {
                new DiskGroup { Model = "3.84 TB", FormFactor = "SFF", Usable = 34.8, Type = "SSD" },
                new DiskGroup { Model = "2 TB", FormFactor = "SFF", Usable = 34.8, Type = "NL" },
            };


            // Selects the first sample group so the view starts with a selection; FirstOrDefault
            // would yield null if the list were empty.
            SelectedDiskGroup = DiskGroups.FirstOrDefault();

        }
    }

    public class DiskGroup
    {
        public string Model { get; set; }
        public string FormFactor { get; set; }
        /// <summary>
        /// Groups created without an explicit count, such as both samples in the constructor, start
        /// with 8 drives.
        /// </summary>
        public int DriveCount { get; set; } = 8;
        public double Usable { get; set; }
        public string Type { get; set; }

    }
}
