namespace VallaNo.Infrastructure.StyleSelectors
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Chooses a tree item style by whether the item's runtime type has a public property named
	/// IsExpanded, whatever its value.
	/// </summary>
	public class TreeItemStyleSelector : StyleSelector
	{
		public Style HasExpandedItemStyle { get; set; }
		public Style NoExpandedItemStyle { get; set; }

		public override Style SelectStyle(object item, DependencyObject container)
		{
			var prop = item.GetType().GetProperty("IsExpanded");
			if (prop is null)
				return NoExpandedItemStyle;

			return HasExpandedItemStyle;
		}
	}
}
