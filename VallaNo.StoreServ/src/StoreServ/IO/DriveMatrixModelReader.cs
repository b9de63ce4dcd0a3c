/*
 * Builds the drive support matrix as a list of DriveSupportMatrixItem from a macro-enabled Excel
 * workbook. The workbook is read from a file in the working directory when one exists, and
 * otherwise from an embedded resource of the same name. Read opens the stream, ReadWorkbook wraps
 * it in a ClosedXML workbook, and ExtractDrivesSupportMatrix walks the table rows, keeping only
 * rows for three system models. Exceptions propagate to the caller, and the elapsed time and row
 * count are traced.
 */
using ClosedXML.Excel;
using VallaNo.Infrastructure.Data;
using VallaNo.ServiceModel;
using VallaNo.StoreServ.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace VallaNo.StoreServ.IO
{
    public class DriveMatrixModelReader
    {
        private const string EXCEL_RESOURCE_FILE = "DriveSupportMatrix.xlsm";

        public static List<DriveSupportMatrixItem> Read()
        {
            var model = new List<DriveSupportMatrixItem>();

            try
            {
                var timer = Stopwatch.StartNew();

                // The path is relative, so which file is found depends on the process working
                // directory.
                if (File.Exists(EXCEL_RESOURCE_FILE))
                {
                    using (var stream = new FileStream(EXCEL_RESOURCE_FILE, FileMode.Open, FileAccess.Read))
                    {
                        model = ReadWorkbook(stream);
                    }
                }
                else
                {
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EXCEL_RESOURCE_FILE))
                    {
                        model = ReadWorkbook(stream);
                    }
                }

                // The timing covers opening the stream and parsing the whole workbook.
                Trace.WriteLine($"3PAR DriveSupport Matrix Database Seeding took {timer.ElapsedMilliseconds}ms...");
            }
            catch (Exception)
            {
                throw;
            }

            return model;
        }

        private static List<DriveSupportMatrixItem> ReadWorkbook(Stream stream)
        {
            var model = new List<DriveSupportMatrixItem>();

            // The workbook is disposed before the list is returned, while the stream is disposed
            // by the caller's using block.
            using (var workbook = new XLWorkbook(stream))
            {
                ExtractDrivesSupportMatrix(workbook, model);
            }

            return model;
        }

        private static void ExtractDrivesSupportMatrix(XLWorkbook workbook, List<DriveSupportMatrixItem> model)
        {
            using (var reader = VallaNo.Infrastructure.Data.XmlTableReader.Create(workbook, 2))
            {
                // The System Model cell must match exactly and case-sensitively, so any other
                // spelling of these models is skipped.
                var systems = new HashSet<string>() { "8000", "9000", "20000" };
                // The counter advances only for kept rows, so Ids run without gaps. For example,
                // sheet rows for 8000, 7000 and 9000 give Ids 0 and 1.
                uint rowNumber = 0;
                while (reader.Read())
                {
                    // NOTE: Record only the Drive Support Matrix items for the 8K/9K/20K
                    var system = reader.GetString("System Model");
                    if (!systems.Contains(system))
                        continue;

                    // Model is read by column position 2, while the other fields go by header
                    // name. SKU is split on '/' with empty parts dropped, so "A/B//C" becomes A, B
                    // and C. IsSelfEncryptedDrive is true only when the cell reads "encrypted" in
                    // any letter case; a null cell or a value such as "SED" gives false.
                    var item = new DriveSupportMatrixItem()
                    {
                        Id = (int)rowNumber++,
                        CapacityGB = reader.GetInt32("Capacity in GB", 0),
                        Model = reader.GetString(2),
                        Type = reader.GetString("Dev Type"),
                        InterfaceProtocol = reader.GetString("Interface Protocol"),
                        InterfaceSpeed = reader.GetString("Drive Interface Speed"),
                        System = system,
                        FormFactor = reader.GetString("Form Factor"),
                        Manufacturer = reader.GetString("Manufacturer"),
                        ManufacturerModel = reader.GetString("Manufacturer Model"),
                        DateIntroduced = reader.GetDateTime("Date Introduced", default(DateTime)),
                        SKU = reader.GetString("SKU").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        UpgradeSKU = reader.GetString("Upgrade SKU"),
                        DriveFamilyName = reader.GetString("Drive Family Name"),
                        IsSelfEncryptedDrive = reader.GetString("Encrypted (SED or FIPS)")?.ToLower() == "encrypted"                        
                    };

                    model.Add(item);
                }

                // This counts only the kept rows, since the list passed in arrives empty from
                // ReadWorkbook.
                Trace.WriteLine($"Read {model.Count} drive support matrix rows from Resource...");
            }
        }
    }
}
