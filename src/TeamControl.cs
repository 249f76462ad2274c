/*
 * Carries extraction confirmations and press feedback between players as Photon events whose only
 * payload is the point's PhotonView ID. A host confirms at once, a client sends the confirm event
 * to the master client, and presses go to the other players in multiplayer. OnEvent, subscribed by
 * Plugin, maps the ID back to the point's ExtractionControl.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace QuotaControl
{
    internal static class TeamControl
    {
        private const byte ConfirmEvent = 161;
        private const byte PressEvent = 162;

        /// <summary>
        /// False when StatsManager is absent or no purchase of the module is recorded; one purchase
        /// or more enables it.
        /// </summary>
        internal static bool Enabled =>
            StatsManager.instance != null
            && StatsManager.instance.itemsPurchased.TryGetValue(ModuleRegistrationPatch.AssetName, out int count)
            && count > 0;

        internal static bool IsHost => SemiFunc.IsMasterClientOrSingleplayer();

        internal static void RequestConfirm(ExtractionPoint point)
        {
            if (IsHost) point.GetComponent<ExtractionControl>()?.Confirm();
            else Send(ConfirmEvent, point, ReceiverGroup.MasterClient);
        }

        internal static void BroadcastPress(ExtractionPoint point)
        {
            if (SemiFunc.IsMultiplayer()) Send(PressEvent, point, ReceiverGroup.Others);
        }

        private static void Send(byte code, ExtractionPoint point, ReceiverGroup receivers) =>
            PhotonNetwork.RaiseEvent(code, point.GetComponent<PhotonView>().ViewID,
                new RaiseEventOptions { Receivers = receivers }, SendOptions.SendReliable);

        internal static void OnEvent(EventData data)
        {
            if (data.Code != ConfirmEvent && data.Code != PressEvent) return;
            // Unknown view IDs and points without an ExtractionControl drop the event.
            ExtractionControl control = PhotonView.Find((int)data.CustomData)?.GetComponent<ExtractionControl>();
            if (control == null) return;
            if (data.Code == PressEvent) control.PressFeedback();
            else control.Confirm();
        }
    }
}
