using System;
using System.ComponentModel.DataAnnotations;



namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// Enum for performance type
    /// </summary>
    public enum PerfMode
    {
        /// <summary>
        /// dedupe off
        /// </summary>
        [Display(Name = "Off")]
        Dedup_Off,

        /// <summary>
        /// dedupe 1x
        /// </summary>
        [Display(Name = "1x")]
        Dedup_1x,

        /// <summary>
        /// dedupe 2x
        /// </summary>
        [Display(Name = "2x")]
        Dedup_2x,

        /// <summary>
        /// dedupe 10x
        /// </summary>
        [Display(Name = "10x")]
        Dedup_10x
    }

    /// <summary>
    /// Support service tiers. Display(Name) supplies the user-facing text.
    /// </summary>
    public enum ProfServiceType
    {
        [Display(Name = "Next Business Day Parts Exchange Support")]
        NBD_Parts,

        [Display(Name = "4H Parts Exchange Support")]
        H4_Parts,

        [Display(Name = "4H Onsite Exchange Support")]
        H4_Onsite,

        /// <summary>
        /// The member name carries a region suffix, but its display text does not.
        /// </summary>
        [Display(Name = "Next Business Day Onsite Exchange Support")]
        NBD_Onsite_Japan
    }
}
