/*
 * Thin wrappers over one shared ManualLogSource, which must be assigned before Info or Error is
 * called.
 */
using BepInEx.Logging;

namespace QuotaControl
{
    internal static class Log
    {
        internal static ManualLogSource Source;

        internal static void Info(string message) => Source.LogInfo(message);

        internal static void Error(string message) => Source.LogError(message);
    }
}
