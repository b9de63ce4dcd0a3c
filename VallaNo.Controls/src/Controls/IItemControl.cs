/*
 * Lets an item hold a reference to the control that hosts it.
 */
using System.Windows;
using System.Windows.Controls;


namespace VallaNo.Windows.Controls
{
    public interface IItemControl
    {
        System.Windows.Controls.Control ParentControl { get; set; }
    }


}
