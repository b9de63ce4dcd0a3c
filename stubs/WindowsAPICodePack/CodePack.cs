// Stand-in for the Windows API Code Pack, written for this project: the open dialog hands on to the
// .NET Framework file and folder dialogs, the network state to System.Net.NetworkInformation.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    /// <summary>Picks a file, or a folder when IsFolderPicker is set.</summary>
    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            bool ok;
            if (IsFolderPicker)
            {
                using var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = InitialDirectory ?? "" };
                ok = dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK;
                if (ok) FileName = dialog.SelectedPath;
            }
            else
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { InitialDirectory = InitialDirectory };
                ok = dialog.ShowDialog() == true;
                if (ok) FileName = dialog.FileName;
            }
            return ok ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}

namespace Microsoft.WindowsAPICodePack.Net
{
    [Flags]
    public enum ConnectivityStates
    {
        None = 0, IPv4Subnet = 0x10, IPv4Internet = 0x40, IPv6Subnet = 0x100, IPv6Internet = 0x400,
    }

    /// <summary>The machine's network state, read from its working non-loopback interfaces: an address
    /// means a subnet, a gateway means a way to the Internet. Nothing is contacted.</summary>
    public static class NetworkListManager
    {
        public static bool IsConnected => Connectivity != ConnectivityStates.None;
        public static bool IsConnectedToInternet => (Connectivity & (ConnectivityStates.IPv4Internet | ConnectivityStates.IPv6Internet)) != 0;

        public static ConnectivityStates Connectivity
        {
            get
            {
                var state = ConnectivityStates.None;
                foreach (var n in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback))
                {
                    var ip = n.GetIPProperties();
                    foreach (var a in ip.UnicastAddresses)
                        state |= a.Address.AddressFamily == AddressFamily.InterNetworkV6 ? ConnectivityStates.IPv6Subnet : ConnectivityStates.IPv4Subnet;
                    foreach (var g in ip.GatewayAddresses)
                        state |= g.Address.AddressFamily == AddressFamily.InterNetworkV6 ? ConnectivityStates.IPv6Internet : ConnectivityStates.IPv4Internet;
                }
                return state;
            }
        }
    }
}
