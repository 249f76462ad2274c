// Stand-in for Photon PUN: views and events in a one-process room.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public static PhotonView Find(int viewID) =>
            Scene.Objects.Select(o => o.GetComponent<PhotonView>()).FirstOrDefault(v => v != null && v.ViewID == viewID);
    }

    public static class PhotonNetwork
    {
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();
        // The stand-in's own: each event raised, with its receivers, for the host's part to hand on.
        public static readonly List<(EventData Data, ReceiverGroup Receivers)> Raised = new List<(EventData, ReceiverGroup)>();

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options, SendOptions sendOptions)
        {
            Raised.Add((new EventData { Code = eventCode, CustomData = eventContent }, options.Receivers));
            return true;
        }
    }
}

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;
        // The stand-in's own: hands an event in as if another player had sent it.
        public void Receive(EventData data) => EventReceived?.Invoke(data);
    }

    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }
}

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
    }

    public struct SendOptions
    {
        public bool Reliability;
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}
