/*
 * Lists the kinds of storage access, each with a Display name and, except Unknown, a description.
 * The TypeConverter attribute binds it to EnumDisplayTypeConverter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    [TypeConverter(typeof(EnumDisplayTypeConverter))]
    public enum AccessType
    {
        /// <summary>
        /// ACCESS_UNKNOWN is value 0, so default(AccessType) and any unset field read as Unknown.
        /// </summary>
        [Display(Name = "Unknown")]
        ACCESS_UNKNOWN, 
        [Display(Name="Random",Description = "Access is randomly distributed across the file or storage device")]
        ACCESS_RANDOM,          // Random access
        [Display(Name ="Sequential",Description = "Access to the file or storage device is sequential")]
        ACCESS_SEQUENTIAL,       // Sequential access
        [Display(Name ="Home Directory",Description = "Access represents file persona operations to a user’s home directory")]
        ACCESS_HOME_DIRECTORY,   // User home directory
    };
}
