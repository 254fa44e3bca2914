using System;
using System.IO;

namespace ConfigManager.Helpers;

public static class PathHelper
{
    /// <summary>
    /// The folder "Logs" beside the running program.
    /// </summary>
    public static string ServiceLogsFolderPath => Path.Combine(AppContext.BaseDirectory, "Logs");
}
