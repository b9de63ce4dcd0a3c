/*
 * Loads the StoreServ data model and publishes it to DataModel.Current and QuickSpecs.Data.
 * Initialize first makes sure a local binary copy exists, building it when absent from the
 * embedded model and the drive support matrix workbook. It then reads the model back, preferring
 * the local file over the embedded resource. Errors at each step are caught and returned as a
 * failed ServiceResult instead of being thrown. Construction runs Initialize and records the new
 * object as the shared instance.
 */
using VallaNo.ServiceModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using QuickSpecs = VallaNo.StoreServ.QuickSpecs;
using VallaNo.StoreServ.IO;
using VallaNo.Infrastructure.Data;

namespace VallaNo.StoreServ.Data
{
    public class DataRepository : VallaNo.ServiceModel.Component
    {
        private const string LOCAL_BIN_FILE = "StoreServ.bin";
        private const string RESOURCE_BIN_FILE = "StoreServ.Data.StoreServ.bin";
        private static DataRepository _Instance;

        /// <summary>
        /// Every construction replaces the shared instance and reloads the data; the result of
        /// Initialize is discarded here.
        /// </summary>
        public DataRepository()
        {
            _Instance = this;
            Initialize();
        }

        public static DataRepository Instance
        {
            get
            {
                // On first access with no instance, one is constructed, which also triggers the
                // load.
                if (_Instance == null)
                {
                    _Instance = new DataRepository();
                }

                return _Instance;
            }
        }

        public ServiceResult<DataModel> Initialize()
        {
            var result = ServiceResult<DataModel>.Success;

            try
            {
                // Its result is not checked, because ReadModel falls back on the embedded resource
                // when no local file exists.
                EnsureModel();
                result = ReadModel();

                if(result.Succeeded)
                {
                    // QuickSpecs.Data is updated only on success, so a failed load leaves its
                    // previous value in place.
                    QuickSpecs.Data = result.Value;
                }
            }
            catch (Exception e)
            {
                result = ServiceResult<DataModel>.FromException(e);
            }

            return result;
        }

        /// <summary>
        /// Ensures that there is a bin created.
        /// If the local bin file doesn't exist, the model
        /// is read from the resource, the drive support
        /// matrix is added and the model is saved to it.
        /// </summary>
        private ServiceResult<DataModel> EnsureModel()
        {
            var result = ServiceResult<DataModel>.Success;

            try
            {
                // An existing local file is left untouched, so changes to the resource or the
                // workbook are not picked up until that file is removed.
                if(!File.Exists(LOCAL_BIN_FILE))
                {
                    result = ResourceModelReader.Read();

                    var driveSupportMatrix = DriveMatrixModelReader.Read();
                    if(driveSupportMatrix != null)
                    {
                        // Copied into a new list so the model holds its own list instance.
                        result.Value.DriveSupportMatrix = new List<DriveSupportMatrixItem>(driveSupportMatrix);
                    }
                    
                    Infrastructure.Data.BinaryFormatter.WriteToBinaryFile(LOCAL_BIN_FILE, result.Value, false);
                }   
            }
            catch (Exception e)
            {
                result = ServiceResult<DataModel>.FromException(e);
            }

            return result;
        }

        /// <summary>
        /// Reads the 3PAR model from storage.
        /// </summary>
        private ServiceResult<DataModel> ReadModel()
        {
            var result = ServiceResult<DataModel>.Success;
            DataModel model = null;

            try 
            {
                // Prefer an external bin file...
                if (File.Exists(LOCAL_BIN_FILE))
                {
                    Trace.WriteLine($"Reading 3PAR data from external file {LOCAL_BIN_FILE}");
                    // A local file that deserializes to null also falls through to the resource
                    // below.
                    model = Infrastructure.Data.BinaryFormatter.ReadFromBinaryFile<DataModel>(LOCAL_BIN_FILE);
                }

                // Otherwise, fallback on internal resource...
                if (model == null)
                {
                    Trace.WriteLine($"Reading 3PAR data from resource {RESOURCE_BIN_FILE}");
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE_BIN_FILE))
                    {
                        model = Infrastructure.Data.BinaryFormatter.ReadFromBinaryStream<DataModel>(stream);
                    }
                }

                // This is assigned before the null check, so a failed read stores null and the
                // next DataModel.Current read returns a new empty model.
                DataModel.Current = model;

                result.Value = model ?? throw new Exception($"Failed to read 3PAR bin file");
            }
            catch (Exception e)
            {
                result = ServiceResult<DataModel>.FromException(e);
            }

            return result;
        }
    }
}
