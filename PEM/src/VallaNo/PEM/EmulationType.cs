/*
 * Lists emulation modes with display names only. There is no Unknown member, so EMULATION_NFS at 0
 * is the default value.
 */
using System.ComponentModel.DataAnnotations;

namespace VallaNo.PEM
{
    public enum EmulationType
    {
        [Display(Name = "NFS")]
        EMULATION_NFS,

        [Display(Name = "CIFS")]
        EMULATION_CIFS,

        [Display(Name = "VTL")]
        EMULATION_VTL,

        [Display(Name = "Catalyst High Bandwidth")]
        EMULATION_HBW,

        [Display(Name = "Catalyst Low Bandwidth")]
        EMULATION_LBW,
    };
}
