namespace VallaNo.Modules.StoreServ
{
    /// <summary>
    /// Support service levels offered with the bill of materials.
    /// </summary>
    public enum DRAROROServiceLevels
    {
        NBD_PARTS,
        _4H_PARTS,
        _4H_ONSITE,
        NBD_ONSITE
    }
}
