using System;
using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    /// <summary>
    /// DISK_UNKNOWN is 0, so it is the default value. The values are implicit and follow
    /// declaration order, so new kinds belong at the end.
    /// </summary>
    public enum DiskType
    {
        [Display(Name = "Unknown")]
        DISK_UNKNOWN, 
        /// <summary>
        /// The spinning media kinds come first and the solid state kinds follow. Moving any member
        /// shifts the numbers of the members after it.
        /// </summary>
        [Display(Name ="HDD 7K RPM",Description = "7200 RPM spinning media")]
        DISK_7K,        //7200 RPM spinning media
        [Display(Name ="HDD 10K RPM",Description = "10000 RPM spinning media")]
        DISK_10K,       //10000 RPM spinning media
        [Display(Name ="HDD 15K RPM",Description = "15000 RPM spinning media")]
        DISK_15K,       //15000 RPM spinning media
        [Display(Name ="SSD SLC",Description = "Single-level Cell Solid State Disk")]
        DISK_SLC,       //Single-level Cell Solid State Disk
        [Display(Name ="SSD MLC",Description = "Multi-level Cell Solid State Disk")]
        DISK_MLC,       //Multi-level Cell Solid State Disk
        /// <summary>
        /// These three members differ only in capacity: 480GB, 1.9TB and 3.84TB.
        /// </summary>
        [Display(Name ="SSD CMLC480",Description = "Consumer Multi-level Cell Solid State Disk of size 480GB")]
        DISK_CMLC480,   //Consumer Multi-level Cell Solid State Disk of size 480GB
        [Display(Name ="SSD CMLC1920",Description = "Consumer Multi-level Cell Solid State Disk of size 1.9TB")]
        DISK_CMLC1920,  //Consumer Multi-level Cell Solid State Disk of size 1.9TB
        [Display(Name ="SSD CMLC3840",Description = "Consumer Multi-level Cell Solid State Disk of size 3.84TB")]
        DISK_CMLC3840,  //Consumer Multi-level Cell Solid State Disk of size 3.84TB
        [Display(Name ="FMD",Description = "Flash Module Drive SSD")]
        DISK_FMD,       //Flash Module Drive SSD
    };
}
