using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Utilities.DotNet;

public static class SecureStringExtensions
{
    /// <summary>
    /// Copies the protected text into a plain string; the unmanaged copy is zeroed at once.
    /// </summary>
    public static String ToPlainString(this SecureString secureString)
    {
        IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
        try
        {
            return Marshal.PtrToStringUni(pointer) ?? String.Empty;
        }
        finally
        {
            Marshal.ZeroFreeGlobalAllocUnicode(pointer);
        }
    }
}
