/*
 * Reports network state from the Windows network list manager and checks reachability by opening a
 * web request.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Microsoft.WindowsAPICodePack.Net;

namespace VallaNo.Infrastructure.Helpers
{
  public class Networking
  {
    public static bool IsConnected => NetworkListManager.IsConnected;

    public static bool IsConnectedToInternet => NetworkListManager.IsConnectedToInternet;

    public static string Connectivity => NetworkListManager.Connectivity.ToString();

    public static async Task<bool> CheckForInternetConnectionAsync(string url = null)
    {
      try
      {
        var myUri = new Uri(url ?? "http://google.com");
        using (var client = new WebClient())
        using (await client.OpenReadTaskAsync(myUri))
        {
          return true;
        }
      }
      catch
      {
        // Any failure, including a malformed url, counts as not connected.
        return false;
      }
    }
  }
}
