using VallaNo.Data;
using Newtonsoft.Json;
using System;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Represents a single entry in the jobs' replication schedule
	/// </summary>
	[Serializable]
	public class ReplicationRouting : Bindable
	{
		private string _JobId;
		private string _TargetHost;
		/// <summary>
		/// Defaults are no schedule, no load balancing, and a window from 06:00 lasting 2 hours.
		/// </summary>
		private ReplicationSchedule _Schedule = ReplicationSchedule.Empty;
		private bool _LoadBalancing = false;
		private BackupWindow _ReplicationWindow = new BackupWindow(TimeSpan.FromHours(6), TimeSpan.FromHours(2));

		/// <summary>
		/// Basic default constructor
		/// </summary>
		public ReplicationRouting()
		{ }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="source">ReplicationRouting to copy from</param>
		public ReplicationRouting(ReplicationRouting source)
		{
			this.JobId = source.JobId;
			this.TargetHost = source.TargetHost;
			// The schedule and window are deep-copied, so the copy can be edited without touching
			// the source.
			this.Schedule = new ReplicationSchedule(source.Schedule);
			this.ReplicationWindow = new BackupWindow(source.ReplicationWindow);
			this.LoadBalancing = source.LoadBalancing;
		}

		/// <summary>
		/// Gets or sets the id of the job
		/// </summary>
		[JsonProperty]
		public string JobId { get { return _JobId; } set { SetProperty(ref _JobId, value); } }

		/// <summary>
		/// Gets or sets the host where jobs are being sent to
		/// </summary>
		[JsonProperty]
		public string TargetHost { get { return _TargetHost; } set { SetProperty(ref _TargetHost, value); } }

		/// <summary>
		/// Gets or sets the distribution of replication jobs
		/// </summary>
		[JsonProperty]
		public ReplicationSchedule Schedule
		{
			get
			{
				// A null schedule, for example one set null by JSON, is replaced with Empty when
				// read.
				if (_Schedule == null)
					_Schedule = ReplicationSchedule.Empty;

				return _Schedule;
			}
			set { SetProperty(ref _Schedule, value); }
		}

		/// <summary>
		/// Gets or sets the window when replication will occur
		/// </summary>
		[JsonProperty]
		public BackupWindow ReplicationWindow
		{
			get
			{
				// default(BackupWindow) is null, so this only fires when the window is null. It
				// then falls back to a 22:00 start lasting 8 hours, which differs from the field
				// default.
				if (default(BackupWindow) == _ReplicationWindow)
					_ReplicationWindow = new BackupWindow(TimeSpan.FromHours(22), TimeSpan.FromHours(8));

				return _ReplicationWindow;
			}
			set { SetProperty(ref _ReplicationWindow, value); }
		}

		/// <summary>
		/// Gets or sets if the replication jobs should be replicated evenly across the targets
		/// </summary>
		[JsonProperty]
		public bool LoadBalancing { get { return _LoadBalancing; } set { SetProperty(ref _LoadBalancing, value); } }

		/// <summary>
		/// Deep-Copy
		/// </summary>
		public ReplicationRouting Clone()
		{
			return new ReplicationRouting(this);
		}

		/// <summary>
		/// Check JobID and Target Host
		/// </summary>
		/// <param name="obj">ReplicationRouting object to compare to</param>
		public override bool Equals(object obj)
		{
			if (obj is ReplicationRouting)
			{
				ReplicationRouting routing = (ReplicationRouting)obj;
				// Routings are equal when both the job and the target match, regardless of
				// schedule or window.
				return (routing.JobId == this.JobId && routing.TargetHost == this.TargetHost);
			}
			else
				return base.Equals(obj);
		}
		/// <summary>
		/// Returns the hash code of the ReplicationRouting object
		/// </summary>
		public override int GetHashCode()
		{
			// Equality is by job and target, and so is the hash.
			return unchecked(((JobId == null ? 0 : JobId.GetHashCode()) * 397) ^ (TargetHost == null ? 0 : TargetHost.GetHashCode()));
		}

		/// <summary>
		/// Returns the JobID and TargetHost of the ReplicationRouting object
		/// </summary>
		public override string ToString()
		{
			return "Job: " + this.JobId + ", Target: " + this.TargetHost;
		}
	}
}
