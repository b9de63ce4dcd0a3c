/*
 * Grid column whose cells are toggle buttons that show or hide their row's details. Each cell's
 * toggle is bound to DataMemberBinding when one is set. The row's DetailsVisibility is bound
 * two-way to the toggle, so each side follows the other.
 */
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace VallaNo.Windows.Controls
{
	public class CustomToggleButtonColumn: GridViewBoundColumnBase
  {		
    public GridViewToggleButtonPresentationMode PresentationMode { get; set; } = GridViewToggleButtonPresentationMode.SimpleCheckBox;

    /// <summary>
    /// The getter always returns null, so no header is shown even though a set value is stored on
    /// the base.
    /// </summary>
    public override object Header
    {
      get
      {
        return null;
      }

      set
      {
        base.Header = value;
      }
    }

		public CustomToggleButtonColumn() 
		{
			// A single click on the cell starts editing.
			this.EditTriggers = GridViewEditTriggers.CellClick;
		}

		public override FrameworkElement CreateCellElement(GridViewCell cell, object dataItem)
		{
      var element = new GridViewToggleButton
      {
        Margin = new Thickness(4, 3, 4, 3),
        PresentationMode = this.PresentationMode,
      };

      if(this.DataMemberBinding != null)
      {
        element.SetBinding(ToggleButton.IsCheckedProperty, this.DataMemberBinding);
      }

      var row = cell.ParentRow as GridViewRow;
      row.SetBinding(GridViewRow.DetailsVisibilityProperty, new Binding("IsChecked")
      {
        Source = element,
        Converter = new BooleanToVisibilityConverter(),
        Mode = BindingMode.TwoWay,
      });

      return element;    
    }    
    
    public override bool CanSort()
		{
			return false;
		}

		public override bool CanFilter()
		{
			return false;
		}

		public override bool CanGroup()
		{
			return false;
		}
	}
}
