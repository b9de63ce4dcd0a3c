using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    /// <summary>
    /// The converter shows the Display names, such as "Full" and "Thin", instead of the member
    /// names. VOLUME_UNKNOWN is 0, so it is the default value.
    /// </summary>
    [TypeConverter(typeof(EnumDisplayTypeConverter))]
    public enum VolumeType
    {
        [Display(Name ="Unknown")]
        VOLUME_UNKNOWN,
        [Display(Name ="Full",Description = "A 3PAR common provisioned virtual volume")]
        VOLUME_CPVV,		// 3PAR Common Provisioned Virtual Volume; 3PAR full provisioning ( previously called thick provisioning)
        [Display(Name="Thin",Description = "A 3PAR thin provisioned virtual volume")]
        VOLUME_TPVV,		// 3PAR Thin Provisioned Virtual Volume - sparse volume.
        [Display(Name ="Dedup",Description = "A 3PAR thin dedupe provisioned virtual volume")]
        VOLUME_TDVV,        // 3PAR Deduplication Virtual Volume - sparse volume.
        /// <summary>
        /// The three _COMP members mirror CPVV, TPVV and TDVV in the same order and add data
        /// compression. They take the values 4 to 6, so each is its base value plus 3. That holds
        /// only while both groups keep this order.
        /// </summary>
        [Display(Name ="Compression",Description = "A 3PAR common provisioned virtual volume with data compression")]
        VOLUME_CPVV_COMP,   // 3PAR Common Provisioned Virtual Volume with data compression
        [Display(Name ="Thin & Compression",Description = "A 3PAR thin provisioned virtual volume with data compression")]
        VOLUME_TPVV_COMP,   // 3PAR Thin Provisioned Virtual Volume with data compression
        [Display(Name ="DeCo",Description = "A 3PAR thin dedup provisioned virtual volume with data compression")]
        VOLUME_TDVV_COMP    // 3PAR Deduplication Virtual Volume with data compression
    };
}
