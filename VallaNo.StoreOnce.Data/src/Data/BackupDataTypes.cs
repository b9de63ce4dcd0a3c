/*
 * Kinds of backed-up data, stored as sbyte and numbered 0 to 15 by position; the aliases at the
 * end share their targets' values.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum BackupDataTypes : sbyte
    {        
        /// <summary>
        /// Inserting a member shifts every later value, and with it any alias pointing past it,
        /// which changes stored or serialized numbers.
        /// </summary>
        JpegTiffPngAudio,        
        CADVideoMedical,
        FileAndPrint,
        Mixed,
        SQLServer,
        Oracle,
        Exchange,
        LotusNotes,
        SharePoint,
        DB2,
        SAP_HANA,
        SAP_HANA_logs,
        NonDedupe,
        DbTransactionLogs,
        VirtualMachineImages,
        TSMProgressive,
        // The policy-export and form names of the types above.
        Database = SQLServer, DB = Oracle, Email = Exchange, Files = FileAndPrint, File = FileAndPrint,
        NotesMail = LotusNotes, VMware = VirtualMachineImages, Transactions = DbTransactionLogs, Tertiary = Mixed
    }
}
