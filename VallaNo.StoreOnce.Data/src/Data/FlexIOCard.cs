using VallaNo.StoreOnce.Data;
using System;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Referes to a FlexIO card for a product model
	/// </summary>
	[Serializable]
	public class FlexIOCard : ProductElement
	{
		private double _MaxThroughput;
		private FlexIOSlotOrdering _FlexIOSlotOrdering = FlexIOSlotOrdering.Forward;

		/// <summary>
		/// Basic default constructor
		/// </summary>
		public FlexIOCard()
		{ }

		/// <summary>
		/// Copy-constructor
		/// </summary>
		/// <param name="source">FlexIOCard to deep-copy</param>
		public FlexIOCard(FlexIOCard source)
		{
			// A null source leaves a blank card with Forward ordering rather than throwing.
			if (source != null)
			{
				SKU = source.SKU;
				Name = source.Name;
				ShortName = source.ShortName;
				// SlotOrdering is copied too, so a copy of a None card keeps None
				// ordering.
				MaxThroughput = source.MaxThroughput;
				SlotOrdering = source.SlotOrdering;
			}
		}

		/// <summary>
		/// Get a placeholder representing 'no card'
		/// </summary>
		public static FlexIOCard None
		{
			// A new instance is built on every read, so callers can change the result without
			// touching a shared value; its empty SKU is what the product list uses to skip it.
			get
			{ return new FlexIOCard() { SKU = string.Empty, Name = DataResources.None, ShortName = DataResources.None, MaxThroughput = 0, SlotOrdering = FlexIOSlotOrdering.None }; }
		}
		/// <summary>
		/// Gets or sets the maximum throughput of the card
		/// </summary>
		public double MaxThroughput { get { return _MaxThroughput; } set { SetProperty(ref _MaxThroughput, value); } }

		/// <summary>
		/// Gets or sets the slot ordering for the flex IO card (i.e. forward or reverse, which determines if the first drive will start in slot 1 or slot X
		/// </summary>
		public FlexIOSlotOrdering SlotOrdering { get { return _FlexIOSlotOrdering; } set { SetProperty(ref _FlexIOSlotOrdering, value); } }

		/// <summary>
		/// Check if Flex IO cards are the same SKU
		/// </summary>
		/// <param name="obj">Flex IO card to compare to</param>
		public override bool Equals(object obj)
		{
			if (obj is FlexIOCard)
			{
				FlexIOCard card = (FlexIOCard)obj;
				// SKUs are compared ignoring case, so cards that differ only in letter case count
				// as equal.
				return card != null && string.Compare(card.SKU, SKU, true) == 0;
			}
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Returns the hash code of the flex IO card
		/// </summary>
		public override int GetHashCode()
		{
			// Equality goes by SKU, but the hash is the base one.
			return base.GetHashCode();
		}

		/// <summary>
		/// Return the SKU
		/// </summary>
		public override string ToString()
		{
			return SKU + " " + Name;
		}
	}
}
