using System;

namespace Utilities.DotNet;

public static class ByteArrayExtensions
{
    /// <summary>
    /// Upper-case hexadecimal text of the bytes, two digits a byte.
    /// </summary>
    public static String ToHexString(this Byte[] bytes)
    {
        return Convert.ToHexString(bytes);
    }
}
