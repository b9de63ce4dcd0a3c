/*
 * Catalog product kinds; Model is an alias of System, and Kit and Capacitykit both alias
 * CapacityKit.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum CatalogProductKinds
    {
        System,
        Drawer,
        CapacityKit,
        Other,
        Model = System,
        Kit = CapacityKit,
        Capacitykit = CapacityKit
    }
}
