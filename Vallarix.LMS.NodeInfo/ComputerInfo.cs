/*
 * Builds a hardware-based node identifier from processor, motherboard, system drive and network
 * interface identifiers. The constructor trims each value and sorts the comma-separated interface
 * list, so their listed order doesn't affect the result. NodeId is recomputed on each access: null
 * unless at least two components are non-blank, otherwise a SHA-256 hash, matching NodeId's
 * 32-byte length check.
 */
using System.Collections.Generic;
using System.Linq;

namespace Vallarix.LMS.NodeInfo
{
    public class ComputerInfo : INodeInfo
    {
        public string ProcessorId { get; }

        public string MotherboardId { get; }

        public string SystemDriveId { get; }

        public string NetIfIds { get; }

        public NodeId NodeId => CalculateNodeId();

        public bool IsValid => CheckHasAtLeast2Components();

        public ComputerInfo(string processorId, string motherboardId, string systemDriveId, string netIfIds)
        {
            ProcessorId = processorId?.Trim();
            MotherboardId = motherboardId?.Trim();
            SystemDriveId = systemDriveId?.Trim();
            NetIfIds = CleanupNetIfIds(netIfIds);
        }

        private static string CleanupNetIfIds(string netIfIds)
        {
            string temp = netIfIds?.Trim();
            if (!string.IsNullOrEmpty(temp))
            {
                // Example: " b, a,,c" splits into pieces that trim to "b", "a", "" and "c"; the
                // empty one is dropped, duplicates are kept, and the join gives "a,b,c".
                var netIfSet = temp.Split(',')
                                    .Select(p => p.Trim())
                                    .Where(p => !string.IsNullOrEmpty(p))
                                    .Order();
                temp = string.Join(",", netIfSet);
            }

            return temp;
        }

        private NodeId CalculateNodeId()
        {
            if (!IsValid)
                return null;

            var value = $"{ProcessorId}|{MotherboardId}|{SystemDriveId}|{NetIfIds}";
            return new NodeId(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value)));
        }

        /// <summary>
        /// Null, empty and whitespace-only values all count as missing here.
        /// </summary>
        private bool CheckHasAtLeast2Components()
            => new List<string>() { ProcessorId, MotherboardId, SystemDriveId, NetIfIds }
                .Count(c => !string.IsNullOrWhiteSpace(c)) >= 2;
    }
}
