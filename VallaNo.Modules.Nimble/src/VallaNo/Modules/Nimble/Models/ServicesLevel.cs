namespace VallaNo.Modules.Nimble.Models
{
    /// <summary>
    /// Support levels offered in the services gallery; the value is the service type id of the
    /// service part numbers.
    /// </summary>
    public enum ServicesLevel
    {
        NextBusinessDay,
        FourHours_NextDay,
        FourHours_Onsite,
        NextDay_Onsite
    }
}
