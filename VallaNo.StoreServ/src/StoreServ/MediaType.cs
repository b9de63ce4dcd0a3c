/*
 * String codes for drive media; DriveWorkload compares a disk group's Type against SSD.
 */
namespace VallaNo.StoreServ
{
   public class MediaType
   {
      public const string SSD = "SSD";
      public const string FC = "FC";
      public const string NL = "NL";
      public const string HD10K = "10K";
      public const string HD15K = "15K";
   }
}
