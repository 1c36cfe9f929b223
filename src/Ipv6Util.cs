/*
 * Resolves a host name to its first DNS address and reports whether that address is IPv4 or IPv6.
 * It also tests whether a string contains an address shaped like dotted IPv4.
 */
using UnityEngine;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

public class Ipv6Util {

    public Ipv6Util(){}

    public static void GetIPAddress(string hostName , out string ip , out AddressFamily af)
    {
        // The outputs start as the host name and IPv4, so the caller keeps these values if
        // resolution throws. That includes an empty address list, where adds[0] fails.
        ip 		= hostName;
        af 		= AddressFamily.InterNetwork;
        try 
        {
            IPAddress[] adds = Dns.GetHostAddresses(hostName);
            ip 	= adds[0].ToString();
            af 	= adds[0].AddressFamily;

            if (af == AddressFamily.InterNetwork) {
                LtLog.Info("==========>>>>>>>>>> Use ipv4 ipAddress: " + ip);
            } else if (af == AddressFamily.InterNetworkV6) {
                LtLog.Info("==========>>>>>>>>>> Get ipv6 ipAddress: " + ip);
            }
        } 
        catch (Exception ex) 
        {
            LtLog.Info(string.Format("GetIPAddress error: {0}", ex.Message));
        }
    }

    public static bool IsIPAddress(string hostOrip) 
    {
        // Only the shape is checked: four dot-separated groups of one to three digits, found
        // anywhere in the string between word boundaries. No group is limited to a range of
        // values.
        Match match = Regex.Match(hostOrip, @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");
        return match.Success;
    }
}
