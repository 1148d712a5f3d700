/*
 * Picks the local IPv4 addresses an SFTP listener may bind to. It scans adapters that are up and
 * are not loopback or tunnel, and drops any address whose subnet contains a configured chassis IP;
 * those dropped addresses are kept in a separate list. When listener IPs are configured, only
 * those addresses are allowed. Both result lists are de-duplicated and returned in an
 * AppSftpBindingPlan, and any configured listener IP with no usable local adapter is written to
 * SftpLog. IP texts go through Share.SanitizeIpv4AddressList.
 */
using SolmeTo.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SolmeTo.Recorder.Comm.SFTP
{
    /// <summary>
    /// Result of GetBindingPlan. A chassis-subnet address skips the allowed check, so no address
    /// appears in both lists.
    /// </summary>
    internal sealed class AppSftpBindingPlan
    {
        public List<IPAddress> AllowedAddresses { get; } = new List<IPAddress>();

        public List<IPAddress> ChassisNetworkAddresses { get; } = new List<IPAddress>();
    }

    internal static class AppSftpNetworkBinding
    {
        /// <summary>
        /// Returns only the allowed list and discards the chassis-network addresses.
        /// </summary>
        public static List<IPAddress> GetAllowedBindAddresses(
            IEnumerable<string> chassisIpTexts,
            IEnumerable<string> sftpIpTexts = null)
        {
            return GetBindingPlan(chassisIpTexts, sftpIpTexts).AllowedAddresses;
        }

        public static AppSftpBindingPlan GetBindingPlan(
            IEnumerable<string> chassisIpTexts,
            IEnumerable<string> sftpIpTexts = null)
        {
            List<IPAddress> chassisIpAddresses = ParseIpAddresses(chassisIpTexts, "chassis");
            List<IPAddress> sftpIpAddresses = ParseIpAddresses(sftpIpTexts, "SFTP listener");
            AppSftpBindingPlan plan = new AppSftpBindingPlan();

            // Adapters and addresses are read at call time, so each call reflects the current
            // network state.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (!IsUsableAdapter(adapter))
                    continue;

                IPInterfaceProperties properties = adapter.GetIPProperties();
                foreach (UnicastIPAddressInformation unicast in properties.UnicastAddresses)
                {
                    if (!IsUsableIpv4Address(unicast.Address))
                        continue;

                    // The mask is needed for the subnet comparison, so an address without one
                    // can't be classified and is left out of both lists.
                    if (unicast.IPv4Mask is null)
                    {
                        SftpLog.Add($"SFTP skipped local address {unicast.Address}: subnet mask is not available.");
                        continue;
                    }

                    IPAddress matchingChassisIp = chassisIpAddresses.FirstOrDefault(chassisIp =>
                        IsInSameSubnet(unicast.Address, unicast.IPv4Mask, chassisIp));

                    if (matchingChassisIp != null)
                    {
                        string skipMessage = $"SFTP skipped local address {unicast.Address}: chassis IP {matchingChassisIp} is on the same subnet.";
                        SftpLog.Add(skipMessage);
                        if (!plan.ChassisNetworkAddresses.Contains(unicast.Address))
                            plan.ChassisNetworkAddresses.Add(unicast.Address);
                        continue;
                    }

                    // An empty listener list means every remaining usable address is allowed.
                    if (sftpIpAddresses.Count > 0 && !sftpIpAddresses.Contains(unicast.Address))
                        continue;

                    if (!plan.AllowedAddresses.Contains(unicast.Address))
                        plan.AllowedAddresses.Add(unicast.Address);
                }
            }

            // Runs after the scan so it reports configured listener IPs that were filtered out or
            // are not present on any adapter.
            foreach (IPAddress sftpIpAddress in sftpIpAddresses)
            {
                if (!plan.AllowedAddresses.Contains(sftpIpAddress))
                    SftpLog.Add($"SFTP listener address {sftpIpAddress} is configured but not available on a usable local adapter.");
            }

            return plan;
        }

        public static List<IPAddress> ParseIpAddresses(IEnumerable<string> ipTexts, string purpose)
        {
            if (ipTexts is null)
                return new List<IPAddress>();

            // Null input gives an empty list; otherwise the texts are passed to the sanitizer as
            // one comma-separated string.
            return Share.SanitizeIpv4AddressList(string.Join(",", ipTexts), purpose);
        }

        private static bool IsUsableAdapter(NetworkInterface adapter)
        {
            if (adapter.OperationalStatus != OperationalStatus.Up)
                return false;

            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                return false;

            if (adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                return false;

            return true;
        }

        private static bool IsUsableIpv4Address(IPAddress address)
        {
            if (address is null || address.AddressFamily != AddressFamily.InterNetwork)
                return false;

            if (IPAddress.IsLoopback(address))
                return false;

            return !address.Equals(IPAddress.Any);
        }

        /// <summary>
        /// Applies the mask byte by byte to both addresses and compares them. The loop length comes
        /// from the local address, which is always IPv4 here (4 bytes).
        /// </summary>
        private static bool IsInSameSubnet(IPAddress localAddress, IPAddress subnetMask, IPAddress remoteAddress)
        {
            byte[] local = localAddress.GetAddressBytes();
            byte[] mask = subnetMask.GetAddressBytes();
            byte[] remote = remoteAddress.GetAddressBytes();

            for (int i = 0; i < local.Length; i++)
            {
                if ((local[i] & mask[i]) != (remote[i] & mask[i]))
                    return false;
            }

            return true;
        }
    }
}
