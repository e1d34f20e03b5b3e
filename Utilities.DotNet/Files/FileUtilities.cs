using System;
using System.IO;

namespace Utilities.DotNet.Files;

public static class FileUtilities
{
    /// <summary>
    /// Creates the folder that will hold the file, when it does not exist yet.
    /// </summary>
    public static void EnsureFilePathIsAvailable(String filePath)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
        if (!String.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }
}
