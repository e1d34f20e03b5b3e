/*
 * Contract for a source of a node identifier and its validity flag.
 */
namespace Vallarix.LMS.NodeInfo
{
    public interface INodeInfo
    {
        NodeId NodeId { get; }

        bool IsValid { get; }
    }
}
