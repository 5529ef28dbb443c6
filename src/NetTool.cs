using System.Collections;
using System.Net.NetworkInformation;
using System.Net.Sockets;

/// <summary>
/// This device's own network address, sent with an activation.
/// </summary>
public static class NetTool
{
    public static string IP = string.Empty;

    /// <summary>
    /// Takes the first IPv4 address of a running interface, the loopback one when there is no other.
    /// </summary>
    public static IEnumerator GetIP()
    {
        string loopback = string.Empty;
        foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (ni.OperationalStatus != OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            {
                continue;
            }
            foreach (UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses)
            {
                if (addr.Address.AddressFamily != AddressFamily.InterNetwork)
                {
                    continue;
                }
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    loopback = addr.Address.ToString();
                }
                else if (IP.Equals(string.Empty))
                {
                    IP = addr.Address.ToString();
                }
            }
        }
        if (IP.Equals(string.Empty))
        {
            IP = loopback;
        }
        yield return 0;
    }
}
