using System;

namespace Utilities.DotNet.Exceptions;

/// <summary>
/// An error met while the program runs, carrying a message for the user.
/// </summary>
public class RuntimeException : Exception
{
    public RuntimeException(String message) : base(message)
    {
    }
}
