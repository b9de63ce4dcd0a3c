/*
 * A Prism bindable view model filled with fixed sample values: two disk groups, three network port
 * entries and four donut chart slices. The constructor fills DiskGroups and then selects its first
 * entry. SummaryList and DonutSampleData build their collections on first read and return that
 * same instance afterwards. Settable properties go through SetProperty, which raises change
 * notification only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using VallaNo.Services;
using VallaNo.StoreServ;
using VallaNo.Modules.StoreServ.Models;

using Prism.Mvvm;

using StoreServ.Data;

namespace VallaNo.Modules.StoreServ.ViewModels
{
	public class DesignViewModel : BindableBase
	{
		public DesignViewModel()
		{
			//Design Params
			this.DiskGroups = new ObservableCollection<DiskGroup>
				{
					new DiskGroup
					{
						Model = "3.84 TB",
						FormFactor = "SFF",
						Usable = 34.8,
						Type = "SSD"
					},
					new DiskGroup
					{
						Model = "2 TB",
						FormFactor = "SFF",
						Usable = 34.8,
						Type = "NL"
					}
				};
			// Must run after DiskGroups is assigned; it selects the "3.84 TB" SSD group so the
			// view starts with a selection, and would give null if the collection were empty.
			this.SelectedDiskGroup = this.DiskGroups.FirstOrDefault();
			// Design params
		}

		/// <summary>
		/// Starts as "MyName" rather than null.
		/// </summary>
		private string _name = "MyName";

		public string Name
		{
			get { return _name; }
			set { SetProperty(ref _name, value); }
		}
        
        private string _description;

		public string Description
		{
			get { return _description; }
			set { SetProperty(ref _description, value); }
		}

		private string _serviceProcessor;

		public string ServiceProcessor
		{
			get { return _serviceProcessor; }
			set { SetProperty(ref _serviceProcessor, value); }
		}
        
        private ObservableCollection<DiskGroup> diskgroups;

		public ObservableCollection<DiskGroup> DiskGroups
		{
			get { return diskgroups; }
			set { SetProperty(ref diskgroups, value); }
		}

        
        private DiskGroup selectedDiskGroup;

		public DiskGroup SelectedDiskGroup
		{
			get { return selectedDiskGroup; }
			set { SetProperty(ref selectedDiskGroup, value); }
		}
        
        private List<NetworkItem> _summaryList;
		public List<NetworkItem> SummaryList
		{
			get
			{
				// Built once on the first get; there is no setter, so no change notification is
				// ever raised for this list.
				if (_summaryList == null)
				{
					_summaryList = new List<NetworkItem>
					{
						new NetworkItem
						{
							Name = "16Gb FC",
							MaxPorts = 12
						},
						new NetworkItem
						{
							Name = "32Gb FC",
							MaxPorts = 4
						},
						new NetworkItem
						{
							Name = "10Gb E",
							MaxPorts = 8
						}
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
				// Later reads return this same collection, so items added or removed by a caller
				// persist.
				if (_DonutSampleData == null)
				{
					_DonutSampleData = new ObservableCollection<MyChartData>
						{
							new MyChartData
							{
								// The four slice values sum to 100 (30 + 3 + 10 + 57).
								Label = "Raid Overhead",
								Value = 30
							},
							new MyChartData
							{
								Label = "System",
								Value = 3
							},
							new MyChartData
							{
								Label = "Spare",
								Value = 10
							},
							new MyChartData
							{
								Label = "Usable",
								Value = 57
							}
						};
				}
				return _DonutSampleData;
			}
		}
	}

	public class DiskGroup
	{
		public string Model { get; set; }
		public string FormFactor { get; set; }
		public double Usable { get; set; }
		public string Type { get; set; }
		/// <summary>
		/// None of the sample groups set this, so both keep the default of 8.
		/// </summary>
		public int DriveCount { get; set; } = 8;
	}
}
