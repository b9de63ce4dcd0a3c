using Prism.Events;
using System;
using System.ComponentModel.DataAnnotations;

namespace VallaNo.Modules.Nimble.Events
{
    #region Enum

    /// <summary>
    /// Hardware parts of an array configuration. The Display names are the labels shown to the
    /// user.
    /// </summary>
    public enum NimbleComponent
    {
        /// <summary>
        /// Represents an array
        /// </summary>
        [Display(Name = "Array")]
        Array,

        /// <summary>
        /// Represents a network
        /// </summary>
        [Display(Name = "Network")]
        Network,

        /// <summary>
        /// Represents a drive shelf
        /// </summary>
        [Display(Name = "DrivePack")]
        DrivePack,

        /// <summary>
        /// Represents a cache shelf
        /// </summary>
        [Display(Name = "CachePack")]
        CachePack,

        /// <summary>
        /// Represents a system control module
        /// </summary>
        [Display(Name = "SCM")]
        SCM
    }

    #endregion
}
