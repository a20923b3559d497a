// Stand-in for the Photon network: views, callbacks and events raised for the master client.
// One process plays both ends: an event raised by a client waits until this peer is the host.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        private static readonly List<object> targets = new List<object>();
        private static readonly Queue<EventData> toMaster = new Queue<EventData>();

        public static bool IsConnected { get; private set; }
        public static bool IsMasterClient { get; private set; }
        // El peer local es el actor 1, dueño del primer jugador (PlayerAvatar.Spawn).
        internal const int LocalActorNr = 1;

        // Driver: offline, host o cliente. Al desconectarse se pierden los eventos pendientes.
        public static void SetRole(bool connected, bool masterClient)
        {
            IsConnected = connected;
            IsMasterClient = connected && masterClient;
            if (!connected) toMaster.Clear();
            Deliver();
        }

        public static void AddCallbackTarget(object target) => targets.Add(target);
        public static void RemoveCallbackTarget(object target) => targets.Remove(target);

        // Solo se transportan eventos para el master client, los únicos que envía el mod.
        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options, SendOptions sendOptions)
        {
            if (options.Receivers != ReceiverGroup.MasterClient) return false;
            toMaster.Enqueue(new EventData { Code = eventCode, CustomData = eventContent, Sender = LocalActorNr });
            Deliver();
            return true;
        }

        private static void Deliver()
        {
            while (IsMasterClient && toMaster.Count > 0)
            {
                var ev = toMaster.Dequeue();
                foreach (var t in targets.OfType<IOnEventCallback>().ToArray()) t.OnEvent(ev);
            }
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private static int lastViewID;
        public int ViewID { get; private set; }
        public int OwnerActorNr { get; internal set; }

        private void Awake() => ViewID = ++lastViewID;

        public static PhotonView Find(int viewID) =>
            Object.FindObjectsByType<PhotonView>(FindObjectsInactive.Include, FindObjectsSortMode.None).FirstOrDefault(v => v.ViewID == viewID);
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() { }
        public virtual void OnDisable() { }
    }
}
