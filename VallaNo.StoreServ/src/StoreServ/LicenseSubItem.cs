/*
 * A plain ILicenseItem holding a key, title and description, with no change notification.
 */
namespace VallaNo.StoreServ
{
  public class LicenseSubItem : ILicenseItem
  {
    public string Key { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
  }
}
