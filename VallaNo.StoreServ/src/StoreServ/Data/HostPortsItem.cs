/*
 * Models host-port choices: a HostPortsItem names a port type and holds bundles, each bundle lists
 * adapter lines plus a total port count, and each adapter line derives its ports and label from
 * its specification and quantity.
 */
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreServ.Data
{
	public class HostPortsItem
	{
		public string Name { get; set; }
		public override string ToString()
		{
			return Name;
		}
		public List<HostPortsBundle> Ports { get; set; } = new List<HostPortsBundle>();
	}

	public class HostPortsBundle
	{
		public int TotalPorts { get; set; } = 0;
		public override string ToString()
		{
			return TotalPorts.ToString();
		}
		/// <summary>
		/// Two bundles are equal when their adapter Labels match in the same order; TotalPorts is
		/// ignored, and any non-bundle or null argument returns false through reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			var o = obj as HostPortsBundle;
			if (o != null)
			{
				System.Collections.Generic.IEnumerable<string> me = from e in this.Adapters
																	select e.Label;
				System.Collections.Generic.IEnumerable<string> them = from e in o.Adapters
																	   select e.Label;
				return System.Linq.Enumerable.SequenceEqual(me, them);
			}
			return base.Equals(obj);
		}
		public override int GetHashCode()
		{
			// Folds the same ordered Labels with the 17/31 scheme so equal bundles hash alike;
			// unchecked lets the product wrap instead of throwing on overflow.
			int hash = 17;
			foreach (HostAdapterItem e in this.Adapters)
			{
				hash = unchecked(hash * 31 + e.Label.GetHashCode());
			}
			return hash;
		}
		public List<HostAdapterItem> Adapters { get; set; } = new List<HostAdapterItem>();
	}

	public class HostAdapterItem
	{
		public int Quantity { get; set; } = 0;
		public HostBusAdapterSpecifications Specifications { get; set; }
		public int TotalPorts
		{
			get
			{
				// PortsA times Quantity, for example 4 ports times 2 adapters gives 8; a null
				// Specifications makes the product null, which becomes 0.
				return ((this.Specifications != null) ? new int?(this.Specifications.PortsA) : null) * this.Quantity ?? 0;
			}
		}
		public string Model
		{
			get
			{
				HostBusAdapterSpecifications specifications = this.Specifications;
				if (specifications == null)
				{
					return null;
				}
				return specifications.Model;
			}
		}
		public string PartNumber
		{
			get
			{
				HostBusAdapterSpecifications specifications = this.Specifications;
				if (specifications == null)
				{
					return null;
				}
				return specifications.PartNumber;
			}
		}
		public string Label
		{
			get
			{
				// For example "8 ports (2 x model)"; a null Model prints as empty.
				return string.Format("{0} ports ({1} x {2})", this.TotalPorts, this.Quantity, this.Model);
			}
		}
		public override string ToString()
		{
			if (this.Specifications != null)
			{
				return this.Label;
			}
			return "unset";
		}
	}
}
