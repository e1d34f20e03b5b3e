using System;
using System.Collections.Generic;
using System.Linq;

namespace Vallarix.LMS.NodeInfo
{
    public class NodeId : IEquatable<NodeId>
    {
        private const int NODE_ID_LENGTH = 32;

        public IEnumerable<byte> Value { get; }

        /// <summary>
        /// 32 bytes always encode to 44 Base64 characters.
        /// </summary>
        public string EncodedValue => Convert.ToBase64String(Value.ToArray());

        public NodeId(IEnumerable<byte> value)
        {
            Value = value;
            // Only 32-byte sequences are accepted, which matches the SHA-256 output length.
            if (Value.Count() != NODE_ID_LENGTH)
            {
                throw new ArgumentException($"The value must be a {NODE_ID_LENGTH}-byte sequence.");
            }
        }

        public NodeId(string value) 
        {
            // Malformed Base64 throws FormatException before the length check runs.
            Value = Convert.FromBase64String(value);
            if (Value.Count() != NODE_ID_LENGTH)
            {
                throw new ArgumentException($"The value must be a {NODE_ID_LENGTH}-byte sequence.");
            }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>
        /// <c>true</c> if the current object is equal to the <paramref name="other" /> parameter; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(NodeId other)
        {
            if (other == null)
                return false;

            // A reference match skips the byte comparison.
            if (this == other)
                return true;

            return Value.SequenceEqual(other.Value);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return EncodedValue;
        }
    }
}
