/*
 * Holds each extraction point's switch from Active to Success until the confirmation bollard is
 * pressed, whenever the feature applies and the bollard is placed. Harmony patches add the
 * component and try to build the bollard before the point's Start, refresh the bollard after every
 * Update, and veto StateSet(Success) unless AllowSuccess is set. Confirm is the host-only,
 * throttled path that sets AllowSuccess around its own StateSet call.
 */
using QuotaControl.Domain;
using UnityEngine;

namespace QuotaControl
{
    internal sealed class ExtractionControl : MonoBehaviour
    {
        private ExtractionPoint point;
        private ConfirmationPanel panel;
        /// <summary>
        /// True only during Confirm's StateSet call; the finally block clears it even if that call
        /// throws.
        /// </summary>
        internal bool AllowSuccess;
        private float nextPress;

        internal void PressFeedback() => panel?.PressFeedback();

        /// <summary>
        /// Holding needs a placed bollard, so a bollard that never finds floor never blocks
        /// extraction.
        /// </summary>
        internal bool CanHoldExtraction => Applies && panel != null && panel.Ready;

        internal bool Applies =>
            TeamControl.Enabled && SemiFunc.RunIsLevel()
            && point != null && !point.isShop;

        private void Awake()
        {
            point = GetComponent<ExtractionPoint>();
        }

        /// <summary>
        /// Creates the bollard only in levels; Create may return null, after which Refresh retries.
        /// </summary>
        internal void CaptureStand()
        {
            if (panel == null && SemiFunc.RunIsLevel())
                panel = ConfirmationPanel.Create(this, point);
        }

        internal void Refresh()
        {
            if (panel == null && Applies) CaptureStand();
            if (panel != null) panel.RefreshVisibility(Applies);
        }

        /// <summary>
        /// Requires the host, a placed bollard, an Active point whose stateSetTo is Idle, and 0.35
        /// s since the last press. Feedback and the broadcast happen before the rules check, so a
        /// rejected press still animates and then plays the cancel sound.
        /// </summary>
        internal void Confirm()
        {
            if (!TeamControl.IsHost || !CanHoldExtraction
                || point.currentState != ExtractionPoint.State.Active
                || point.stateSetTo != ExtractionPoint.State.Idle
                || Time.unscaledTime < nextPress) return;
            nextPress = Time.unscaledTime + .35f;
            PressFeedback();
            TeamControl.BroadcastPress(point);
            // Called before CanConfirm so the haul values it reads come after this update.
            point.HaulInternalStatsUpdate();
            if (!CanConfirm())
            {
                point.soundCancel.Play(point.transform.position, 1f, 1f, 1f, 1f);
                return;
            }
            AllowSuccess = true;
            try
            {
                point.StateSet(ExtractionPoint.State.Success);
                Log.Info("Manual extraction confirmed by shop stand.");
            }
            finally { AllowSuccess = false; }
        }

        internal ExtractionPoint Point => point;

        internal Vector3 ConfirmationPosition =>
            panel != null ? panel.ButtonPosition : point.transform.position;

        /// <summary>
        /// Success needs the tube fully down (tubeSlamDownEval at 1 or more) plus the haul and
        /// Halloween-tower inputs that ExtractionRules weighs.
        /// </summary>
        private bool CanConfirm()
        {
            return ExtractionRules.CanConfirm(
                TeamControl.Enabled,
                point.currentState == ExtractionPoint.State.Active,
                point.haulGoalFetched, point.haulGoal,
                point.haulCurrent,
                point.tubeSlamDownEval >= 1f,
                SemiFunc.GameEventIsHalloween()
                    && point.halloweenTower != null
                    && point.halloweenTower.ExtractionWait());
        }

        private void OnDestroy()
        {
            // The bollard is destroyed explicitly together with the point.
            if (panel != null) Destroy(panel.gameObject);
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(ExtractionPoint), "Start")]
    internal static class PointSetupPatch
    {
        private static void Prefix(ExtractionPoint __instance)
        {
            ExtractionControl control = __instance.GetComponent<ExtractionControl>()
                ?? __instance.gameObject.AddComponent<ExtractionControl>();
            control.CaptureStand();
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(ExtractionPoint), "Update")]
    internal static class PointRefreshPatch
    {
        private static void Postfix(ExtractionPoint __instance)
        {
            __instance.GetComponent<ExtractionControl>()?.Refresh();
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(ExtractionPoint), "StateSet")]
    internal static class ManualSuccessPatch
    {
        /// <summary>
        /// Returning false skips the original StateSet. Only the Active-to-Success change is held,
        /// and only while CanHoldExtraction is true and Confirm has not set AllowSuccess.
        /// </summary>
        private static bool Prefix(ExtractionPoint __instance,
            ExtractionPoint.State newState)
        {
            if (newState != ExtractionPoint.State.Success
                || __instance.currentState != ExtractionPoint.State.Active) return true;
            ExtractionControl control = __instance.GetComponent<ExtractionControl>();
            return control == null || !control.CanHoldExtraction || control.AllowSuccess;
        }
    }
}
