// Stand-in for the host framework's utilities: feature switches, list helpers, process arguments,
// install directory, the scripting engine's start-up files and message formatting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Melmedex.Utilities
{
    public static class Features
    {
        public static FeatureSet Current { get; internal set; } = new FeatureSet();
    }

    public class FeatureSet
    {
        private readonly HashSet<string> _enabled = new HashSet<string>();

        public void Enable(string featureName)
        {
            _enabled.Add(featureName);
        }

        public FeatureState GetFeatureState(string featureName)
        {
            return new FeatureState(_enabled.Contains(featureName));
        }
    }

    public class FeatureState
    {
        internal FeatureState(bool isEnabled)
        {
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }

    public static class ListOperations
    {
        public static T First<T>(IEnumerable<T> list)
        {
            return list.First();
        }
    }
}

namespace Melmedex.Utilities.Process
{
    public static class ProcessUtilities
    {
        // The arguments the process was started with, the program first.
        public static string[] GetProcessArguments(int processId)
        {
            if (processId == Environment.ProcessId)
            {
                return Environment.GetCommandLineArgs();
            }
            return File.ReadAllText($"/proc/{processId}/cmdline").Split('\0', StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

namespace Ans.Common.Utilities
{
    public static class PathHelper
    {
        public static string InstallDirectory => AppContext.BaseDirectory;
    }

    public static class ResolveHelper
    {
        internal static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }
}

namespace Melmedex.Core.Scripting
{
    // The scripting engine is not rebuilt: a start-up file is read and recorded as run.
    public static class ScriptingEngineFactory
    {
        private static readonly List<string> _executedFiles = new List<string>();

        public static IReadOnlyList<string> ExecutedFiles => _executedFiles;

        public static void ExecuteFileOnStartup(string pythonFilePath)
        {
            // Nothing in the file is run, so its script errors never surface; only a missing or
            // unreadable file throws, whereas the real engine executes it.
            File.ReadAllText(pythonFilePath);
            _executedFiles.Add(pythonFilePath);
        }
    }
}

namespace Melmedex.Core.Locale
{
    public static class Message
    {
        public static string Format(string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
