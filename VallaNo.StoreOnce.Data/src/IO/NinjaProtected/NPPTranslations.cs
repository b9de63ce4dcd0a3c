/*
 * Converts short backup application codes into display names or BackupApplications values, and
 * converts a retention length in days into a retention band.
 */
using VallaNo.StoreOnce.Data;
using System;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    public static class NPPTranslations
    {

        /// <summary>
        /// Codes are matched exactly and case-sensitively with ==, so 'BE' or ' be' fall through;
        /// any unknown code, or null, returns 'Other'.
        /// </summary>
        public static string FromTypeAbbreviation(String type)
        {
            if (type == "be")
            {
                return "BackupExecutive";
            }
            if (type == "dp")
            {
                return "DataProtector";
            }
            if (type == "nbu")
            {
                return "NetBackup";
            }
            if (type == "nw")
            {
                return "NetWorker";
            }
            if (type == "cv")
            {
                return "CommVault";
            }
            if (type == "veeam")
            {
                return "Veeam";
            }
            if (type == "tsm")
            {
                return "TSM";
            }
            return "Other";
        }

        /// <summary>
        /// Uses the same codes as FromTypeAbbreviation, but 'tsm', every unlisted code and null all
        /// return Other.
        /// </summary>
        public static BackupApplications EnumFromTypeAbbreviation(String type)
        {
            if (type == "be")
            {
                return BackupApplications.BackupExecutive;
            }
            if (type == "dp")
            {
                return BackupApplications.DataProtector;
            }
            if (type == "nbu")
            {
                return BackupApplications.NetBackup;
            }
            if (type == "nw")
            {
                return BackupApplications.Networker;
            }
            if (type == "cv")
            {
                return BackupApplications.CommVault;
            }
            if (type == "veeam")
            {
                return BackupApplications.Veeam;
            }
            if (type == "tsm")
            {
                return BackupApplications.Other;
            }
            return BackupApplications.Other;
        }

        /// <summary>
        /// Under 14 days gives Short, 14 to 31 inclusive gives Medium, and above 31 gives Long. For
        /// example, 13 gives Short, 14 and 31 give Medium, and 32 gives Long; zero and negative
        /// values give Short.
        /// </summary>
        public static NPPBackupRetentionPeriods FromRetentionDays(int retentionDays)
        {
            if (retentionDays < 14)
            {
                return NPPBackupRetentionPeriods.Short;
            }
            else if (retentionDays <= 31)
            {
                return NPPBackupRetentionPeriods.Medium;
            }
            else
                return NPPBackupRetentionPeriods.Long;
        }

    }
}
