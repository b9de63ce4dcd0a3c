/*
 * Holds a built-in lookup table that maps a backup application's policy or job type name to a
 * BackupDataTypes category, and answers lookups against it. Items builds the table on first read
 * into one static list that every caller shares. MapType passes the application name through
 * NormalizeApplicationName, then scans Items for the first row whose type name and application
 * both match, ignoring case. When no row matches, it returns Mixed. Callers need no setup, because
 * the first read of Items, directly or through MapType, fills the table.
 */
using VallaNo.StoreOnce.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    /// <summary>
    /// One row of the table: a policy type name as a backup application reports it, the application
    /// it belongs to, and the data category it is counted under. Instances carry no behaviour; the
    /// static members own the table and the lookup.
    /// </summary>
    public class NPPPolicyType
    {
        /// <summary>
        /// Backing store for Items. It starts null and is created and filled on the first read of
        /// Items; after that, every read returns this same list object.
        /// </summary>
        private static List<NPPPolicyType> _items;

        /// <summary>
        /// Leaves both names null and DataType at the default (zero) BackupDataTypes value.
        /// </summary>
        public NPPPolicyType()
        {
        }

        /// <summary>
        /// Used to build every row of the table below; the arguments are stored as given, with no
        /// checks or trimming.
        /// </summary>
        public NPPPolicyType(String typeName, String applicationName, BackupDataTypes dataType)
        {
            TypeName = typeName;
            ApplicationName = applicationName;
            DataType = dataType;
        }

        /// <summary>
        /// MapType compares this with the caller's policy type as a whole string, ignoring case.
        /// </summary>
        public String TypeName { get; set; }
        /// <summary>
        /// Compared with the normalised application name; the table's rows use 'Data Protector',
        /// 'Netbackup', 'Commvault', 'Networker', 'Backup Exec' and 'Veeam'.
        /// </summary>
        public String ApplicationName { get; set; }
        /// <summary>
        /// MapType returns this when the row is the first match.
        /// </summary>
        public BackupDataTypes DataType { get; set; }

        /// <summary>
        /// Returns the shared table and fills it on demand. The list is returned by reference, so a
        /// caller that adds or removes rows changes what MapType sees for the rest of the process.
        /// A caller that clears the list gets the built-in rows back on the next read.
        /// </summary>
        public static List<NPPPolicyType> Items
        {
            get
            {
                // Covers the first read, when the static field is still null.
                if (_items == null)
                {
                    _items = new List<NPPPolicyType>();
                }

                // Filling depends on Count and not on the null check, so an emptied list is
                // rebuilt, while a list with even one row is returned unchanged.
                if (_items.Count == 0)
                {
                    // Rows are grouped by application in this order: Data Protector, Netbackup,
                    // Commvault, Networker, Backup Exec, Veeam. A type name alone is not a key.
                    // For example, 'DB2' maps to Database under Data Protector and Netbackup but
                    // to DB2 under Networker, so MapType needs the application to pick the row.
                    // Order matters only where more than one row matches, since the first one
                    // wins.
                    _items.Add(new NPPPolicyType("DB2", "Data Protector", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("E2010", "Data Protector", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("FileSystem", "Data Protector", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("IDB", "Data Protector", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Informix", "Data Protector", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("Lotus", "Data Protector", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("MBX", "Data Protector", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("MSESE", "Data Protector", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("MSExchange", "Data Protector", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("MSSHAREPOINT", "Data Protector", BackupDataTypes.SharePoint));
                    _items.Add(new NPPPolicyType("MSSPS", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("MSSQL", "Data Protector", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("MSVSSW", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("MSVSSW-APP", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Mailbox", "Data Protector", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("NetWare", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("OmniDB", "Data Protector", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Oracle8", "Data Protector", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Oracle8pc", "Data Protector", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("RawDisk", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("SAP", "Data Protector", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("SAPDB", "Data Protector", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("Sybase", "Data Protector", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("VBFS", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("VDSA", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("VEAgent", "Data Protector", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("VMware", "Data Protector", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("VSS", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("WinFS", "Data Protector", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("rawdisk", "Data Protector", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("stream", "Data Protector", BackupDataTypes.Mixed));
                    // Data Protector, Netbackup, Commvault and Networker each list an 'undef' type
                    // mapped to Mixed, which is also the value MapType returns when nothing
                    // matches.
                    _items.Add(new NPPPolicyType("undef", "Data Protector", BackupDataTypes.Mixed));
                    // Netbackup rows are stored under 'Netbackup' with a lowercase b, the exact
                    // spelling NormalizeApplicationName returns for any name that contains
                    // NetBackup.
                    _items.Add(new NPPPolicyType("AFS", "Netbackup", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("DB2", "Netbackup", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("DSSU", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("DataStore", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("FlashBackup", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("FlashBackup-Windows", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Hyper-V", "Netbackup", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("Informix-On-BAR", "Netbackup", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("Lotus-Notes", "Netbackup", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("MS-Exchange-Server", "Netbackup", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("MS-SQL-Server", "Netbackup", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("MS-Windows", "Netbackup", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("MS-Windows-NT", "Netbackup", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Ms-Exchange-Server", "Netbackup", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("MS-SharePoint", "Netbackup", BackupDataTypes.SharePoint));
                    _items.Add(new NPPPolicyType("NBU_Catalog", "Netbackup", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("NCR-Teradata", "Netbackup", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("NDMP", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("NetWare", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("OS/2", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Oracle", "Netbackup", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Enterprise-Vault", "Netbackup", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("PureDisk-Export", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("SAP", "Netbackup", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Split-Mirror", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Standard", "Netbackup", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Sybase", "Netbackup", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Vault", "Netbackup", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("VMWare", "Netbackup", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("undef", "Netbackup", BackupDataTypes.Mixed));
                    // Commvault rows use long descriptive type names such as 'Linux File System'.
                    // MapType matches them only as whole strings, never by prefix or substring, so
                    // a caller must pass the full text.
                    _items.Add(new NPPPolicyType("AIX File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("FreeBSD File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("FreeBSD File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("HP-UX File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("IRIX File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Linux File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Macintosh File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("OpenVMS File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("NAS", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Solaris File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows NT File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows 2000 File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows 2003 32-bit File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows 2003 64-bit File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows 2008 32-bit File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows 2008 64-bit File System", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Active Directory", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("DB2 (Windows)", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("DB2 (UNIX)", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("DB2 MultiNode (UNIX)", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("Documentum", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Image Level", "Commvault", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Informix", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("IBM Domino (Notes Database for Windows)", "Commvault", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("IBM Domino (Notes Database for UNIX)", "Commvault", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("IBM Domino (Notes Document for Windows)", "Commvault", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("IBM Domino (Notes Document for UNIX)", "Commvault", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("Exchange 5.5 Database", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Microsoft Exchange Database", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Microsoft Exchange Mailbox", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Microsoft Exchange Public Folder", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Exchange Database", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Exchange Mailbox", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Exchange Public Folder", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("SQL Server", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("MySQL ", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("Oracle Database", "Commvault", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Oracle RAC", "Commvault", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("PostGreSQL", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("SAP (Oracle)", "Commvault", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("SAP (MAXDB)", "Commvault", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("SharePoint Server", "Commvault", BackupDataTypes.SharePoint));
                    _items.Add(new NPPPolicyType("Sybase", "Commvault", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Virtual Server", "Commvault", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("Content Store", "Commvault", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Domino Mailbox Archiver", "Commvault", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("Exchange Public Folder Archiver", "Commvault", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("File Archiver for Windows", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("File Archiver for Unix", "Commvault", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("SharePoint Archiver", "Commvault", BackupDataTypes.SharePoint));
                    _items.Add(new NPPPolicyType("undef", "Commvault", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("NMDA", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("NMD", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("NMMedi", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("NMM", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("NMSQL", "Networker", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("NMO", "Networker", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("NMSAP", "Networker", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Snapshot Management", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("PowerSnap", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("PowerSnap 2.5.x", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("SnapImage", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Hyper-V", "Networker", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("Vmware", "Networker", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("Solaris Zones", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("IBM Lpar/Wpar", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("HP Vpar/Npar/IVM", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Solaris LDOM", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Xen", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Solaris", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("AIX OS", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Linux  ", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Windows NT Server on Intel", "Networker", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Lotus Notes", "Networker", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("DB2", "Networker", BackupDataTypes.DB2));
                    _items.Add(new NPPPolicyType("Microsoft Exchange 2010", "Networker", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Microsoft Exchange 2013", "Networker", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("VSS OTHER", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("VSS USER DATA", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("VSS SYSTEM SERVICES", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("VSS SYSTEM BOOT", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("VSS SYSTEM FILESET", "Networker", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Sybase", "Networker", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Informix", "Networker", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("Sharepoint", "Networker", BackupDataTypes.SharePoint));
                    _items.Add(new NPPPolicyType("MSSQL", "Networker", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("RMAN", "Networker", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("undef", "Networker", BackupDataTypes.Mixed));
                    // Backup Exec and Veeam rows have no 'undef' entry; their unlisted types still
                    // resolve to Mixed through MapType's fallback.
                    _items.Add(new NPPPolicyType("Files and Folders", "Backup Exec", BackupDataTypes.Files));
                    _items.Add(new NPPPolicyType("Enterprise Vault", "Backup Exec", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Lotus Domino", "Backup Exec", BackupDataTypes.NotesMail));
                    _items.Add(new NPPPolicyType("Microsoft Exchange", "Backup Exec", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("Virtual Machines", "Backup Exec", BackupDataTypes.VMware));
                    _items.Add(new NPPPolicyType("Microsoft SharePoint", "Backup Exec", BackupDataTypes.SharePoint));
                    _items.Add(new NPPPolicyType("Microsoft SQL", "Backup Exec", BackupDataTypes.Database));
                    _items.Add(new NPPPolicyType("NDMP", "Backup Exec", BackupDataTypes.Mixed));
                    _items.Add(new NPPPolicyType("Oracle", "Backup Exec", BackupDataTypes.DB));
                    _items.Add(new NPPPolicyType("Archive Options", "Backup Exec", BackupDataTypes.Email));
                    _items.Add(new NPPPolicyType("VM image", "Veeam", BackupDataTypes.VMware));
                    // This is the only row mapped to Transactions.
                    _items.Add(new NPPPolicyType("Transaction Log", "Veeam", BackupDataTypes.Transactions));
                    _items.Add(new NPPPolicyType("Endpoint", "Veeam", BackupDataTypes.Files));
                }
                return _items;
            }
        }

        /// <summary>
        /// Finds the data category for a policy type reported by an application. Both inputs are
        /// compared as whole strings, ignoring case, after the application name goes through
        /// NormalizeApplicationName. For example, MapType("ms-sql-server", "NetBackup Server")
        /// normalises the application to 'Netbackup', matches the 'MS-SQL-Server' row and returns
        /// Database, while MapType("Foo", "Veeam") matches nothing and returns Mixed. A null
        /// application throws inside NormalizeApplicationName, because the table is never empty
        /// when scanned. A null policyType matches no row and yields Mixed.
        /// </summary>
        public static BackupDataTypes MapType(String policyType, String application)
        {
            // The query is deferred: it runs only when FirstOrDefault enumerates it, and it stops
            // at the first matching row. NormalizeApplicationName is called again for each row
            // examined and gives the same result every time.
            var mappings = from i in Items
                           where String.Compare(policyType, i.TypeName, true) == 0
                                   && String.Compare(NormalizeApplicationName(application), i.ApplicationName, true) == 0
                           select i;
            // Where several rows match, the earliest row in Items wins. Because case is ignored,
            // rows whose names differ only in case all match the same input.
            var sel = mappings.FirstOrDefault();
            // Any unmatched pair, including an application the table does not list, falls back to
            // Mixed instead of failing.
            if (sel == null)
            {
                return BackupDataTypes.Mixed;
            }
            return sel.DataType;
        }

        /// <summary>
        /// Returns the table's 'Netbackup' spelling for any application name that contains
        /// 'NetBackup' anywhere, in any case, so longer product strings still reach those rows.
        /// Every other name, including an empty string, is returned unchanged and must then equal a
        /// table application name apart from case. A null argument throws from IndexOf.
        /// </summary>
        public static string NormalizeApplicationName(string application)
        {
            // For example, 'NETBACKUP server' gives index 0 and returns 'Netbackup', while 'Data
            // Protector' gives -1 and is returned as it is.
            if (application.IndexOf("NetBackup", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return "Netbackup";
            }
            return application;
        }
    }
}
