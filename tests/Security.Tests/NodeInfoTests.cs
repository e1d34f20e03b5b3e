/*
 * Checks that ComputerInfo builds a node id that ignores spacing, blank entries and the order of
 * the network ids, and that it has no node id with fewer than two usable components. It also
 * checks that NodeId round-trips through Base64 and accepts exactly 32 bytes.
 */
using System;
using System.Linq;
using Vallarix.LMS.NodeInfo;
using Xunit;

namespace Security.Tests;

public class NodeInfoTests
{
    [Fact]
    public void ComputerInfo_GivesTheSameNodeIdWhateverTheNetworkIdOrderAndSpacing()
    {
        var info = new ComputerInfo("cpu", "board", "drive", "aa:01,bb:02");
        // Trimming, the empty entries and the reversed network-id order must all give the same id
        // as the plain form.
        var reordered = new ComputerInfo(" cpu ", "board", "drive", " bb:02, ,aa:01,");

        Assert.True(info.IsValid);
        Assert.NotNull(info.NodeId);
        Assert.True(info.NodeId.Equals(reordered.NodeId));
        Assert.False(info.NodeId.Equals(new ComputerInfo("cpu2", "board", "drive", "aa:01,bb:02").NodeId));
    }

    [Fact]
    public void ComputerInfo_WithFewerThanTwoComponents_IsInvalidWithNoNodeId()
    {
        // Blank, null and empty values count as missing, leaving only "cpu".
        var info = new ComputerInfo("cpu", " ", null!, "");

        Assert.False(info.IsValid);
        Assert.Null(info.NodeId);
    }

    [Fact]
    public void NodeId_RoundTripsThroughBase64AndRejectsOtherLengths()
    {
        var nodeId = new NodeId(Enumerable.Range(0, 32).Select(i => (byte)i));

        Assert.True(nodeId.Equals(new NodeId(nodeId.EncodedValue)));
        // Both 31 raw bytes and 33 bytes given as Base64 are refused, so the length check applies
        // to both constructors.
        Assert.Throws<ArgumentException>(() => new NodeId(new byte[31]));
        Assert.Throws<ArgumentException>(() => new NodeId(Convert.ToBase64String(new byte[33])));
    }
}
