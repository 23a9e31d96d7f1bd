// Stand-in for the network library (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon). No server is
// rebuilt: a raised event is printed and kept in PhotonNetwork.Sent, and the stand-in's own
// PhotonNetwork.Deliver hands the subscribers an event from another player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }

    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
        public int[] TargetActors;
    }

    public class Player
    {
        public int ActorNumber { get; }
        public Player(int actorNumber) { ActorNumber = actorNumber; }
    }

    public class LoadBalancingClient
    {
        public event Action<EventData> EventReceived;
        internal void Receive(EventData ev) => EventReceived?.Invoke(ev);
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();
        /// <summary>
        /// LocalPlayer can be set here; in PUN it is read-only and comes from the connection.
        /// </summary>
        public static Player LocalPlayer { get; set; }
        public static readonly List<(byte code, object[] data, RaiseEventOptions options)> Sent = new List<(byte, object[], RaiseEventOptions)>();

        /// <summary>
        /// Always returns true and only records the event; PUN returns false when the client is not
        /// in a room.
        /// </summary>
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options, SendOptions sendOptions)
        {
            object[] data = eventContent as object[] ?? new[] { eventContent };
            string to = options.TargetActors != null ? "actors [" + string.Join(",", options.TargetActors) + "]" : options.Receivers.ToString();
            Console.WriteLine("Event " + eventCode + " to " + to + ": " + string.Join(", ", data.Select(Show)));
            Sent.Add((eventCode, data, options));
            return true;
        }

        // The stand-in's own call: an event from player sender arrives.
        public static void Deliver(byte code, int sender, params object[] data) =>
            NetworkingClient.Receive(new EventData { Code = code, Sender = sender, CustomData = data });

        private static string Show(object v) =>
            v is string s ? "\"" + s.Replace("\n", "\\n") + "\"" :
            v is int[] ids ? "[" + string.Join(",", ids) + "]" :
            v is float f ? f.ToString("0.##", CultureInfo.InvariantCulture) :
            Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public static PhotonView Find(int viewID) =>
            UnityEngine.Object.FindObjectsByType<PhotonView>(FindObjectsSortMode.None).FirstOrDefault(v => v.ViewID == viewID);
    }
}
