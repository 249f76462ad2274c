/*
 * On load, hands the logger to Log, subscribes TeamControl to Photon events and applies all
 * Harmony patches in this assembly.
 */
using BepInEx;
using HarmonyLib;
using Photon.Pun;

namespace QuotaControl
{
    [BepInPlugin(Guid, "Quota Control", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private const string Guid = "quotacontrol";

        private void Awake()
        {
            Log.Source = Logger;
            PhotonNetwork.NetworkingClient.EventReceived += TeamControl.OnEvent;
            new Harmony(Guid).PatchAll();
        }
    }
}
