/*
 * Enumerates storage product models. It has no TypeConverter attribute, and only some members
 * carry a Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace PEM.Data
{
    public enum ProductType
    {
        [Display(Name ="Unknown")]
        PRODUCT_UNKNOWN, 
        /// <summary>
        /// No member sets a value, so each is numbered by position: PRODUCT_UNKNOWN is 0,
        /// PRODUCT_7200 is 1 and PRODUCT_670 is 47. Inserting a member anywhere but the end shifts
        /// every later value.
        /// </summary>
        PRODUCT_7200,
        PRODUCT_7400,
        PRODUCT_7450,
        PRODUCT_10000,
        PRODUCT_9500,
        PRODUCT_XP7,
        PRODUCT_7200C,
        PRODUCT_7400C,
        PRODUCT_7440C,
        PRODUCT_7450C,
        [Display(Name ="StoreServ 8200")]
        PRODUCT_8200,
        [Display(Name = "StoreServ 8400")]
        PRODUCT_8400,
        [Display(Name ="StoreServ 8440")]
        PRODUCT_8440,
        [Display(Name ="StoreServ 8450")]
        PRODUCT_8450,
        [Display(Name ="StoreServ 20450")]
        PRODUCT_20450,
        [Display(Name ="StoreServ 20800")]
        PRODUCT_20800,
        [Display(Name ="StoreServ 20850")]
        PRODUCT_20850,
        PRODUCT_1040,
        PRODUCT_2040,
        PRODUCT_CS240HC,
        PRODUCT_CS242HC,
        PRODUCT_CS250HC,
        PRODUCT_4335,
        PRODUCT_4335DSM,
        PRODUCT_4530,
        PRODUCT_4530DSM,
        PRODUCT_20840,
        PRODUCT_3200,
        PRODUCT_XP7G2,
        PRODUCT_2042,
        PRODUCT_2050,
        PRODUCT_2052,

        /// <summary>
        /// Members with no Display attribute, such as PRODUCT_2052 just above at value 32, have no
        /// display name of their own, unlike this group starting at 33.
        /// </summary>
        [Display(Name = "StoreServ 20800R2")]
        PRODUCT_20800R2,
        [Display(Name = "StoreServ 20840R2")]
        PRODUCT_20840R2,
        [Display(Name = "StoreServ 20850R2")]
        PRODUCT_20850R2,
        [Display(Name = "StoreServ 9450")]
        PRODUCT_9450,
        PRODUCT_3200DSM,
        PRODUCT_1050,
        PRODUCT_VSA,  

        [Display(Name = "StoreOnce 3620")] 
        PRODUCT_3620,  
        [Display(Name = "StoreOnce 3640")] 
        PRODUCT_3640,  
        [Display(Name = "StoreOnce 5200")] 
        PRODUCT_5200,  
        [Display(Name = "StoreOnce 5250")] 
        PRODUCT_5250,  
        [Display(Name = "StoreOnce 5650")] 
        PRODUCT_5650,
        
        /// <summary>
        /// The last three members take 45, 46 and 47, continuing directly after PRODUCT_5650 at 44.
        /// </summary>
        [Display(Name = "3PAR 630")]
        PRODUCT_630,
        [Display(Name = "3PAR 650")]
        PRODUCT_650,
        [Display(Name = "3PAR 670")]
        PRODUCT_670,
    };
}
