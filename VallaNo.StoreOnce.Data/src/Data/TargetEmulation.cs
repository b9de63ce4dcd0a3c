/*
 * Names the target emulations whose throughput the configuration algorithms look up for each
 * product; the first five members carry display labels and the last six alias earlier values.
 */
using VallaNo.Data;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    /// <summary>
    /// Each member's ShortName gives the compact label and Name the full one, separately from the
    /// member's identifier.
    /// </summary>
    public enum TargetEmulation
    {
        [Display(Name = "VTL", ShortName = "VTL")]
        VTL,
        [Display(Name = "NAS CIFS", ShortName = "CIFS")]
        NAS_CIFS,
        [Display(Name = "NAS NFS", ShortName = "NFS")]
        NAS_NFS,
        [Display(Name = "Catalyst Low Bandwidth", ShortName = "Catalyst Low")]
        CatalystLowBand ,
        [Display(Name = "Catalyst High Bandwidth", ShortName = "Catalyst High")]
        CatalystHighBand,
        /// <summary>
        /// Members from here on declare no Display labels.
        /// </summary>
        StoreOnceSystem,
        B24ELRBucket,
        B24Tape,
        B10Bucket,
        B10Tape,
        B24Bucket,
        /// <summary>
        /// An alias shares its target's value, so turning such a value into text may give either
        /// name.
        /// </summary>
        CIFS = NAS_CIFS,
        NFS = NAS_NFS,
        OST_LowBand = CatalystLowBand,
        OST_HighBand = CatalystHighBand,
        CLB_Low = CatalystLowBand,
        CLB_High = CatalystHighBand
    }
}
