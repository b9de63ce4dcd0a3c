using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace RackViewer
{
    /// <summary>
    /// DriveSlots
    /// </summary>
    public class DriveSlots : ObservableCollection<Drive>
    {
        /// <summary>
        /// Gets the free.
        /// </summary>
        /// <value>The free.</value>
        public int Free
        {
            get
            {
                // A slot counts as free when its Name is null or empty, whatever its SKU or
                // colour.
                return this.Where(x => string.IsNullOrEmpty(x.Name)).Count();
            }
        }

        public DriveSlots()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DriveSlots"/> class.
        /// </summary>
        /// <param name="slots">The slots.</param>
        public DriveSlots(int slots)
        {
            for (int i = 0; i < slots; i++)
            {
                // Ids start at 1, so Drive.SlotLabel shows them from 0 ("Slot 0" for Id 1).
                this.Add(new Drive() { Id = i + 1 });
            }
        }

        /// <summary>
        /// Adds the drives.
        /// </summary>
        /// <param name="driveModel">The drive model.</param>
        /// <param name="driveSKU">The drive.</param>
        /// <param name="driveCount">The drive count.</param>
        public int AddDrives(string driveModel, string driveSKU, string description, string driveColor, int driveCount, int modulo = 1)
        {
            // A return below 0 means there is no room, and nothing is changed.
            int nextAvailableSlot = GetNextAvailableSlot(driveModel, modulo);
            if (nextAvailableSlot < 0)
            {
                return 0;
            }

            int added = 0;
            // Fills slots one after another from the start slot and stops at the end of the
            // collection or at the first slot already in use, and the return value
            // may be below driveCount. Description and driveSKU are not stored.
            for (int i = 0; i < driveCount && nextAvailableSlot < this.Count && string.IsNullOrEmpty(this.Items[nextAvailableSlot].Name); i++)
            {
                this.Items[nextAvailableSlot].Name = driveModel;
                // ConvertFromString throws on a colour string it cannot read, after earlier slots
                // have already been filled.
                this.Items[nextAvailableSlot].DriveColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(driveColor));
                nextAvailableSlot++;
                added++;
            }
            return added;
        }

        /// <summary>
        /// Gets the next available slot for a drive of a particular model
        /// </summary>
        /// <param name="driveModel">The drive model.</param>
        /// <returns>System.Int32.</returns>
        private int GetNextAvailableSlot(string driveModel, int modulo = 2)
        {
            int index = -1;
            var lastPhysicalDriveModelInSlot = this.Items.Where(x => x.Name != null && x.Name == driveModel).LastOrDefault();
            if (lastPhysicalDriveModelInSlot != null)
            {
                // Searches forward from the last slot that holds this model, so drives of one
                // model stay next to each other. The last slot is never returned on this path.
                for (int i = this.IndexOf(lastPhysicalDriveModelInSlot); i < this.Count; i++)
                {
                    if (string.IsNullOrEmpty(this.Items[i].Name) && i != this.Items.Count - 1)
                    {
                        return i;
                    }
                }
            }
            else
            {
                var firstEmptySlot = this.Where(x => string.IsNullOrEmpty(x.Name)).FirstOrDefault();
                if (firstEmptySlot != null)
                {
                    // Rounds the first empty index up to a multiple of modulo; e.g. index 3 with
                    // modulo 2 gives 4. A modulo of 0 throws DivideByZeroException inside Ceiling.
                    int firstEmptySlotIndex = Ceiling(this.IndexOf(firstEmptySlot), modulo);
                    while (firstEmptySlotIndex < this.Count && !string.IsNullOrEmpty(this.Items[firstEmptySlotIndex].Name))
                    {
                        firstEmptySlotIndex = Ceiling(firstEmptySlotIndex + 1, modulo);
                        if (firstEmptySlotIndex >= this.Count)
                            return index;
                    }
                    return firstEmptySlotIndex;
                }
            }
            return index;
        }

        /// <summary>
        /// Rounds value up to the next multiple of significance; e.g. (5, 4) gives 8 and (8, 4)
        /// stays 8.
        /// </summary>
        private int Ceiling(int value, int significance)
        {
            if (value % significance != 0)
            {
                return ((value / significance) * significance) + significance;
            }
            else
                return value;
        }
    }
}
