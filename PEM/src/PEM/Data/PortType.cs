/*
 * Enumerates host port kinds, each with a display name and description. Conversion goes through
 * EnumDisplayTypeConverter.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    [TypeConverter(typeof(EnumDisplayTypeConverter))]
    public enum PortType
    {
        [Display(Name ="Unknown",Description = "Unknown")]
        PORT_UNKNOWN, 
        [Display(Name ="8Gb FC", Description = "8Gb Fibre Channel")]
	    PORT_FC8,
        [Display(Name ="16Gb FC",Description = "16Gb Fibre Channel")]
	    PORT_FC16,
        /// <summary>
        /// PORT_FC32 is pinned to 7, and PORT_ISCSI1 restarts the count at 3. That gives ISCSI10
        /// the value 4, SAS6 5 and SAS12 6, so the values 0 to 7 stay distinct even though they are
        /// not in declaration order.
        /// </summary>
        [Display(Name ="32Gb FC", Description = "32Gb Fibre Channel")]
	    PORT_FC32 = 7,
        [Display(Name ="1GbE iSCSI",Description = "1GbE iSCSI")]
	    PORT_ISCSI1 = 3, 
        [Display(Name ="10GbE iSCSI",Description = "10GbE iSCSI")]
	    PORT_ISCSI10,
        [Display(Name ="6Gb SAS",Description = "6Gb SAS")]
	    PORT_SAS6,
        [Display(Name ="12Gb SAS",Description = "12Gb SAS")]
	    PORT_SAS12,
    };
}
