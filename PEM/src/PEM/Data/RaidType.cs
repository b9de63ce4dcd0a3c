using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    /// <summary>
    /// RAID_UNKNOWN is 0, so it is the default value. Values follow declaration order.
    /// </summary>
    public enum RaidType
    {
        [Display(Name = "Unknown")]
        RAID_UNKNOWN,
        [Display(Name ="Raid 1",Description = "RAID 1 – standard mirror")]
        RAID_1, // Standard mirror
        [Display(Name ="Raid 5",Description = "RAID 5 – striped with distributed parity")]
        RAID_5, // Standard single parity (N+1) distributed parity stripes;
        [Display(Name ="Raid 6",Description = "RAID 6 – striped with double parity")]
        RAID_6, // Standard double parity (N+2) distributed double parity stripes

        /// <summary>
        /// These 10K disk variants have no Display attribute. They take the values 4, 5 and 6,
        /// after RAID_6.
        /// </summary>
        RAID_1_NW_10, // Mirror with 10K disks
        RAID_5_NW_10, // RAID 5 with 10K disks
        RAID_6_NW_10, // RAID 6 with 10K disks
    };
}
