using VallaNo.StoreServ.Data;

namespace VallaNo.Modules.StoreServ
{
    /// <summary>
    /// A number of drives of one drive specification.
    /// </summary>
    public class DriveSpecGroup
    {
        public DriveSpecGroup(int quantity, DriveSpecifications specifications)
        {
            Quantity = quantity;
            Specifications = specifications;
        }

        public int Quantity { get; }
        public DriveSpecifications Specifications { get; }
    }
}
