/*
 * Lists the protocols used to access storage, each with a display name and a description.
 */
using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    public enum ProtocolType
    {
        /// <summary>
        /// There is no Unknown member, so PROTO_RAW is value 0 and the default.
        /// </summary>
        [Display(Name="RAW",Description = "Block or raw access to the storage device")]
        PROTO_RAW,  // Raw device or volume
        [Display(Name ="SMB 3",Description = "Access to files using version 3 of the Server Message Block protocol")]
        PROTO_SMB3, // SMB 3.0
        [Display(Name ="NFS 4",Description = "Access to files using version 4 of the Network File System protocol")]
        PROTO_NFS4, // NFS 4.0
    };
}
