/*
 * Lists the rack dispersal styles, stored as ushort; Normal aliases TopDown.
 */
#region

#endregion

namespace VallaNo.StoreOnce.Controls
{
  public enum RackDispersalStyles : ushort
  {
    TopDown,
    VerticalAlternation,
    Normal = TopDown
  }
}
