using System;
using System.Collections.Generic;
using StoreServ.Data;
using VallaNo.StoreServ.Data;

namespace VallaNo.Services.StoreServ
{
    /// <summary>
    /// Interface defining all services needed for the 3PAR Quote Module
    /// </summary>
    public interface IStoreServService
	{
		/// <summary>
		/// Returns <see cref="StorageArraySpecifications"/> by model
		/// </summary>
		/// <param name="model">3PAR model name</param>
		/// <param name="nodes">Number of nodes</param>
		/// <returns></returns>
		StorageArraySpecifications GetArrayByModel(string model, int nodes = 2);
        /// <summary>
        /// Returns a list of drives for a 3PAR model
        /// </summary>
        /// <param name="arrayId">3PAR id</param>
        /// <param name="IncludeObsolete">Flag to include obsolete drive models</param>
        /// <returns></returns>
        IEnumerable<DriveSpecifications> GetArrayDrives(int arrayId, bool IncludeObsolete = false);
		/// <summary>
		/// Returns drive by Id
		/// </summary>
		/// <param name="driveId">Drive ID</param>
		/// <returns></returns>
		DriveSpecifications GetDrive(int driveId);
		/// <summary>
		/// Returns an HBA by part number
		/// </summary>
		/// <param name="PartNumber">part number</param>
		/// <returns></returns>
		HostBusAdapterSpecifications GetHostBusAdapter(string PartNumber);
		/// <summary>
		/// Returns a list of service processors
		/// </summary>
		/// <param name="arrayId">Id of 3PAR Array</param>
		/// <param name="IncludeObsolete">Flag to include obsolete models</param>
		/// <returns></returns>
		IEnumerable<ServiceProcessorSpecifications> GetArrayServiceProcessors(int arrayId, bool IncludeObsolete = false);
		/// <summary>
		/// Returns a service processor by model
		/// </summary>
		/// <param name="model">Service processor model</param>
		/// <returns></returns>
		ServiceProcessorSpecifications GetServiceProcessor(string model);
		/// <summary>
		/// Returns a list of supported drive enclosures
		/// </summary>
		/// <param name="ArrayModel">3PAR model</param>
		/// <param name="integration">Factory or Field builds</param>
		/// <returns></returns>
		IEnumerable<StorageEnclosureSpecifications> GetSupportedEnclosures(string ArrayModel, string integration = "Factory");
		/// <summary>
		/// Returns cabling rules of a 3PAR model
		/// </summary>
		/// <param name="ArrayModel">3PAR model</param>
		/// <param name="numNodes">Number of nodes</param>
		/// <param name="numEnclosures">Number of drive enclosures</param>
		/// <param name="AdditionalHBA">Additional HBA present</param>
		/// <returns></returns>
		CablingInfo GetCablingInformation(string ArrayModel, int numNodes, int numEnclosures, bool AdditionalHBA);
    }
}
