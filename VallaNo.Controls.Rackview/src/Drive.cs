using System;
using System.Windows.Media;

namespace RackViewer
{
    /// <summary>
    /// Drive class
    /// </summary>
    public class Drive
    {

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Left null until AddDrives gives a colour, so bindings must allow a null brush.
        /// </summary>
        public SolidColorBrush DriveColor { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the SKU.
        /// </summary>
        /// <value>The sku.</value>
        public string SKU { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is not empty.
        /// </summary>
        /// <value><c>true</c> if this instance is not empty; otherwise, <c>false</c>.</value>
        public bool IsNotEmpty
        {
            get
            {
                // This uses the same emptiness rule as DriveSlots.Free: a null or empty Name means
                // an empty slot.
                return !String.IsNullOrEmpty(this.Name);
            }
        }

        /// <summary>
        /// Gets the label of the slot
        /// </summary>
        /// <value>The slot label.</value>
        public string SlotLabel
        {
            get
            {
                // Ids start at 1, so the label starts at 0. Ids of 0 or less are also shown as 0.
                return String.Format("Slot {0}", Math.Max(0, Id - 1));
            }
        }

        /// <summary>
        /// Gets or sets the show symbol.
        /// </summary>
        /// <value>The show symbol.</value>
        public object ShowSymbol
        {
            get;
            set;
        }


        /// <summary>
        /// Returns a string representation of a drive
        /// </summary>
        /// <returns>System.String.</returns>
        public override string ToString()
        {
            // Lists and combo boxes without a template show this text, so empty bays read "Empty".
            if (!this.IsNotEmpty)
            {
                return "Empty";
            }
            return this.Name;
        }
    }
}
