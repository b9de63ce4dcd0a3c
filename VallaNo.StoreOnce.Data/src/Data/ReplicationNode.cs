using VallaNo.Data;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Represents a Replication Node (e.g. StoreOnce or Cloud Bank Target)
	/// </summary>
	[Serializable]
	public class ReplicationNode : Bindable
	{
		/// <summary>
		/// Special constant for a Cloud Bank node
		/// </summary>
		public const string CLOUD_BANK = "System_CloudBank";

		private string _Id;
		private string _UnitId;
		private string _FamilyName;
		private string _Name;
		private string _Label;
		private ObservableCollection<BackupJob> _Jobs;
		/// <summary>
		/// New nodes are placed at 200,200 on the canvas.
		/// </summary>
		private double _Left = 200;
		private double _Top = 200;
		private double _TotalBytes;
		private double _BackupTotalBytes;
		private double _ReplicationBytes;
		private double _Width;
		private double _Height;
		private bool _IsExpanded = true;
		private ReplicationSchedule _Schedule = ReplicationSchedule.Empty;
		/// <summary>
		/// The default replication window starts at 06:00 and runs for 2 hours.
		/// </summary>
		private BackupWindow _ReplicationWindow = new BackupWindow(TimeSpan.FromHours(6), TimeSpan.FromHours(2));
		private ProductModel _Model;

		/// <summary>
		/// Basic default constructor
		/// </summary>
		public ReplicationNode()
		{ }

		/// <summary>
		/// Constructor that allows setting the parent ProductModel node
		/// </summary>
		/// <param name="model">ProductModel parent</param>
		public ReplicationNode(ProductModel model) : this()
		{
			this.Model = model;
			// Id and UnitId both take the model's UnitId.
			this.Id = model.UnitId;
			this.UnitId = model.UnitId;
			this.FamilyName = model.FamilyName;
			this.Name = model.Name;
			this.Label = model.Label;
			this.Left = model.Left;
			this.Top = model.Top;
			this.Width = model.Width;
			this.Height = model.Height;
			this.IsExpanded = model.IsExpanded;
			// Schedule and window are cloned so that editing the node does not change the model.
			this.Schedule = model.Schedule.Clone();
			this.ReplicationWindow = model.ReplicationWindow.Clone();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="model">ReplicationNode to deep-copy from</param>
		public ReplicationNode(ReplicationNode model) : this()
		{
			this.Model = model.Model;
			// Schedule and window are cloned so that editing the copy does not change the original.
			this.Schedule = model.Schedule.Clone();
			this.ReplicationWindow = model.ReplicationWindow.Clone();
			this.Id = model.UnitId;
			this.UnitId = model.UnitId;
			this.FamilyName = model.FamilyName;
			this.Name = model.Name;
			this.Label = model.Label;
			this.Left = model.Left;
			this.Top = model.Top;
			this.Width = model.Width;
			this.Height = model.Height;
			this.IsExpanded = model.IsExpanded;
			// Adding the cloned jobs raises OnJobsChanged, which recalculates these byte totals
			// again, including TotalBytes.
			this.BackupTotalBytes = model.BackupTotalBytes;
			this.ReplicationBytes = model.ReplicationBytes;

			foreach (BackupJob job in model.Jobs)
				this.Jobs.Add(job.Clone());
		}

		/// <summary>
		/// Deep-Copy
		/// </summary>
		public ReplicationNode Clone() { return new ReplicationNode(this); }

		/// <summary>
		/// Parent (virtual) productmodel object
		/// </summary>
		[JsonIgnore]
		public ProductModel Model { get { return _Model; } set { SetProperty(ref _Model, value); } }

		/// <summary>
		/// ID of the Node
		/// </summary>
		[JsonProperty]
		public string Id { get { return _Id; } set { SetProperty(ref _Id, value); } }

		/// <summary>
		/// Id of the node within the ('logical') scenario 
		/// </summary>
		[JsonProperty]
		public string UnitId { get { return _UnitId; } set { SetProperty(ref _UnitId, value); } }

		/// <summary>
		/// Gets the model name (e.g. 'SOR 7 5100')
		/// </summary>
		[JsonProperty]
		public string FamilyName { get { return _FamilyName; } set { SetProperty(ref _FamilyName, value); } }

		/// <summary>
		/// Gets the base model name (i.e. 'SOR7')
		/// </summary>
		[JsonProperty]
		public string Name { get { return _Name; } set { SetProperty(ref _Name, value); } }

		/// <summary>
		/// Gets the label of the Node, typically <see cref="UnitId"/>-StoreOnce
		/// </summary>
		[JsonProperty]
		public string Label { get { return _Label; } set { SetProperty(ref _Label, value); } }

		/// <summary>
		/// Total size of all backups on the node
		/// </summary>
		[JsonProperty]
		public double TotalBytes { get { return _TotalBytes; } set { SetProperty(ref _TotalBytes, value); } }

		/// <summary>
		/// Total size of backup jobs on the node (excludes replicated jobs)
		/// </summary>
		[JsonProperty]
		public double BackupTotalBytes { get { return _BackupTotalBytes; } set { SetProperty(ref _BackupTotalBytes, value); } }

		/// <summary>
		/// Total size of replicated backup jobs on the node
		/// </summary>
		[JsonProperty]
		public double ReplicationBytes { get { return _ReplicationBytes; } set { SetProperty(ref _ReplicationBytes, value); } }

		/// <summary>
		/// The left (x-axis) origin for the node on the replication topology canvas
		/// </summary>
		[JsonProperty]
		public double Left { get { return _Left; } set { SetProperty(ref _Left, value); } }

		/// <summary>
		/// The top (y-axis) origin for the node on the replication topology canvas
		/// </summary>
		[JsonProperty]
		public double Top { get { return _Top; } set { SetProperty(ref _Top, value); } }

		/// <summary>
		/// The width (x-axis) of the node on the replication topology canvas
		/// </summary>
		[JsonProperty]
		public double Width { get { return _Width; } set { SetProperty(ref _Width, value); } }

		/// <summary>
		/// The height (y-axis) of the node on the replication topology canvas
		/// </summary>
		[JsonProperty]
		public double Height { get { return _Height; } set { SetProperty(ref _Height, value); } }

		/// <summary>
		/// Flag for expanded (detailed) view on the replication topology canvas
		/// </summary>
		[JsonProperty]
		public bool IsExpanded { get { return _IsExpanded; } set { SetProperty(ref _IsExpanded, value); } }

		/// <summary>
		/// Replication node's replication schedule
		/// </summary>
		[JsonProperty]
		public ReplicationSchedule Schedule { get { return _Schedule; } set { SetProperty(ref _Schedule, value); } }

		/// <summary>
		/// Replication node's backup window
		/// </summary>
		[JsonProperty]
		public BackupWindow ReplicationWindow { get { return _ReplicationWindow; } set { SetProperty(ref _ReplicationWindow, value); } }

		/// <summary>
		/// Returns true if the given <paramref name="job"/> is listed as a child of this node
		/// </summary>
		public bool ContainsJob(BackupJob job) { return Jobs.Where(item => item.Id == job.Id).FirstOrDefault() != null; }

		/// <summary>
		/// Number of backup jobs on the node
		/// </summary>
		public int BackupJobCount { get { return Jobs.Where(job => !job.IsReplicated).Count(); } }

		/// <summary>
		/// Number of replication jobs on the node
		/// </summary>
		public int ReplicationJobCount { get { return Jobs.Where(job => job.IsReplicated).Count(); } }

		/// <summary>
		/// Collection of child backup jobs
		/// </summary>
		[JsonProperty]
		public ObservableCollection<BackupJob> Jobs
		{
			// The collection is created on first read with the handler attached, so the totals
			// track every change.
			get
			{
				if (this._Jobs == null)
				{
					this._Jobs = new ObservableCollection<BackupJob>();
					this._Jobs.CollectionChanged += OnJobsChanged;
				}
				return this._Jobs;
			}
			set
			{
				if (this._Jobs != value)
				{
					// The handler is moved from the old collection to the new one, so the old one
					// no longer updates this node. Assigning a collection does not recalculate the
					// totals until it changes.
					if (this._Jobs != null) { this._Jobs.CollectionChanged -= OnJobsChanged; }
					this._Jobs = value;
					if (this._Jobs != null) { this._Jobs.CollectionChanged += OnJobsChanged; }
				}
			}
		}

		/// <summary>
		/// Event handler for changes in the collection of child jobs
		/// </summary>
		protected void OnJobsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// All three totals are rebuilt from the full job list on every change. Example: jobs
			// of 10 and 5 with the 5 replicated give 10 backup, 5 replication and 15 total.
			double backupJobSizes = 0;
			double replicationJobSizes = 0;
			double totalSizes = 0;
			// Update the sizes of the node
			foreach (BackupJob job in this.Jobs)
			{
				totalSizes += job.Size;
				if (job.IsReplicated)
					replicationJobSizes += job.Size;
				else
					backupJobSizes += job.Size;
			}
			this.BackupTotalBytes = backupJobSizes;
			this.ReplicationBytes = replicationJobSizes;
			this.TotalBytes = totalSizes;
		}

		/// <summary>
		/// Remove a child <paramref name="job"/> from the node
		/// </summary>
		public void RemoveJob(BackupJob job)
		{
			if (job != null)
			{
				// The matches are copied to a list first, because removing items while enumerating
				// the live query would throw. Every job with the same Id is removed.
				foreach (var j in new System.Collections.Generic.List<BackupJob>(Jobs.Where(item => item.Id == job.Id)))
					this.Jobs.Remove(j);
			}
		}
	}
}
