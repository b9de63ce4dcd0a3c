/*
 * Plain data record holding a parameter and app name together with a numeric bin and its value.
 */
using System;

namespace Infosight.Models
{
    public class InfosightWorkload
    {
        public String parameter { get; set; }
        public String app { get; set; }
        public double bin { get; set; }
        public double value { get; set; }
    }

}
