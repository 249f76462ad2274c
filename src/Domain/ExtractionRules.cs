/*
 * Returns true only when enabled, active and goalFetched hold, tubeDown holds, halloweenWait is
 * false and current is at least goal.
 */
namespace QuotaControl.Domain
{
    internal static class ExtractionRules
    {
        internal static bool CanConfirm(bool enabled, bool active, bool goalFetched, int goal,
            int current, bool tubeDown, bool halloweenWait) =>
            enabled && active && goalFetched && current >= goal && tubeDown && !halloweenWait;
    }
}
