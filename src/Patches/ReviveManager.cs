/*
 * Handles the revive key and the network request behind it. Each frame Update reads the configured
 * key. The host, or an offline player, first revives heads others hold or that sit in carts, then
 * revives its chosen head directly and pays with its own HP. A client instead sends event 199 to
 * the master client, whose OnEvent checks the request and does the revive and charge. Every revive
 * goes through TryReviveFromHead, and every charge is written through StatsManager using health
 * read by reflection.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;

namespace BetaRevive.Patches
{
    /// <summary>
    /// Lives on the ShopManager's GameObject, where ShopManagerPatch adds it; implementing
    /// IOnEventCallback lets Photon hand raised events to OnEvent.
    /// </summary>
    internal class ReviveManager : MonoBehaviourPunCallbacks, IOnEventCallback
    {
        private const byte ReviveEventCode = 199;

        public override void OnEnable()
        {
            base.OnEnable();
            // Registering as a callback target is what routes events to OnEvent; OnDisable removes
            // it, so a disabled manager receives none.
            PhotonNetwork.AddCallbackTarget(this);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        private void Update()
        {
            // Parsing ignores case, so the default "h" maps to Key.H; a name that is not an Input
            // System Key silently turns the feature off.
            if (!Enum.TryParse(ConfigManager.reviveKey.Value, true, out Key key)) return;
            if (Keyboard.current == null) return;

            var button = Keyboard.current[key];
            if (button == null || !button.wasPressedThisFrame) return;

            PlayerAvatar me = PlayerController.instance?.playerAvatarScript;
            if (me == null || me.playerHealth == null || me.photonView == null) return;

            PlayerHealth myHealth = me.playerHealth;
            int currentHealth = (int)AccessTools.Field(typeof(PlayerHealth), "health").GetValue(myHealth);

            int HPcost = ConfigManager.hpCost.Value;

            // With health 15 and a cost of 20, the method stops here, before anything is revived
            // or sent.
            if (currentHealth < HPcost) return;

            // El host reanima cabezas que otros sujetan o que están dentro del carrito (fallback).
            if (!PhotonNetwork.IsConnected || PhotonNetwork.IsMasterClient)
            {
                AutoReviveHeldHeads(me, HPcost);
                AutoReviveInCarts(HPcost);
                // Health is read again because the cart pass may pick this player as the nearest
                // payer and lower their health. The held-head pass never charges this player.
                currentHealth = (int)AccessTools.Field(typeof(PlayerHealth), "health").GetValue(myHealth);
                if (currentHealth < HPcost) return;
            }

            PlayerDeathHead headToRevive = null;

            // Prioridad 1: la cabeza que tú estás agarrando literal.
            if (PlayerControllerPatch.isGrab && PlayerControllerPatch.grabHead != null)
            {
                headToRevive = PlayerControllerPatch.grabHead;
            }
            // Prioridad 2 (solo host): la cabeza más cercana que otro jugador tiene
            // agarrada; se revive pagando lo indicado.
            else if (!PhotonNetwork.IsConnected || PhotonNetwork.IsMasterClient)
            {
                // Used only when the caller is not holding a head; FindAssistedHead returns null
                // when no other player is holding a dead head.
                headToRevive = FindAssistedHead(me);
                if (headToRevive != null)
                {
                    BetaRevive.mls.LogInfo($"[xero] Asistencia del host: reviviendo cabeza en manos de otro jugador (pagas {HPcost} HP).");
                }
            }

            if (headToRevive?.playerAvatar == null) return;

            // Offline / host: la autoridad soy yo, ejecuto sin mandar eventos.
            if (!PhotonNetwork.IsConnected || PhotonNetwork.IsMasterClient)
            {
                // Health is only charged when a revive happened; for example, health 100 with cost
                // 20 stores 80.
                if (!TryReviveFromHead(headToRevive)) return;
                var steamId = SemiFunc.PlayerGetSteamID(me);
                StatsManager.instance.SetPlayerHealth(steamId, currentHealth - HPcost, false);
                return;
            }

            // Cliente: la autoridad es siempre el host. Le pido por evento que revive y me cobre.
            var headView = headToRevive.GetComponent<PhotonView>();
            if (headView == null) return;
            // The host treats this cost as a floor and raises it to its own setting, then
            // re-checks the requester's health itself.
            object data = new object[] { headView.ViewID, me.photonView.ViewID, HPcost };
            var opts = new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient };
            // Sent reliably and only to the master client, which is the only receiver that acts on
            // it.
            PhotonNetwork.RaiseEvent(ReviveEventCode, data, opts, ExitGames.Client.Photon.SendOptions.SendReliable);
        }

        /// <summary>
        /// Host: alguien me pide desde su mod revivirle pagando su propio HP.
        /// Data = [int headViewId, int requesterViewId, int hpCost].
        /// </summary>
        public void OnEvent(ExitGames.Client.Photon.EventData photonEvent)
        {
            if (photonEvent.Code != ReviveEventCode) return;
            // OnEvent on a non-master client ignores the event, so each request is handled at most
            // once.
            if (!PhotonNetwork.IsMasterClient) return;
            if (!(photonEvent.CustomData is object[] data) || data.Length < 3) return;

            // Each element must be a boxed int; any other shape drops the request.
            if (!(data[0] is int headViewId) || !(data[1] is int requesterViewId) || !(data[2] is int hpCost)) return;
            if (hpCost < 0) return;
            // If a client sends 5 while the host's setting is 20, the client is charged 20; a
            // larger client value is kept as sent.
            hpCost = Math.Max(hpCost, ConfigManager.hpCost.Value);

            PlayerDeathHead head = FindHead(headViewId);
            if (head?.playerAvatar == null) return;

            PlayerAvatar requester = FindAvatar(requesterViewId);
            if (requester == null || requester.playerHealth == null) return;
            // The requester's view must be owned by the actor that sent the event, so a request
            // can only spend the HP of the sender's own avatar.
            if (requester.photonView?.OwnerActorNr != photonEvent.Sender) return;

            int currentHealth = (int)AccessTools.Field(typeof(PlayerHealth), "health").GetValue(requester.playerHealth);
            if (currentHealth < hpCost) return;

            if (!TryReviveFromHead(head)) return;

            var steamId = SemiFunc.PlayerGetSteamID(requester);
            StatsManager.instance.SetPlayerHealth(steamId, currentHealth - hpCost, false);
        }

        /// <summary>
        /// Returns the dead head closest to the caller that at least one player is grabbing,
        /// excluding the caller's own head; returns null when none qualifies.
        /// </summary>
        internal static PlayerDeathHead FindAssistedHead(PlayerAvatar me)
        {
            PlayerDeathHead best = null;
            float bestDist = float.MaxValue;

            foreach (var head in UnityEngine.Object.FindObjectsByType<PlayerDeathHead>(
                         FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (head == null || head.playerAvatar == null || head.playerAvatar == me) continue;

                var physObj = head.GetComponent<PhysGrabObject>();
                if (physObj == null || physObj.playerGrabbing == null || physObj.playerGrabbing.Count == 0) continue;

                // deadSet is a private flag read by reflection; a head whose avatar is not marked
                // dead is skipped.
                if (!(bool)AccessTools.Field(typeof(PlayerAvatar), "deadSet").GetValue(head.playerAvatar)) continue;

                float d = Vector3.Distance(me.transform.position, head.transform.position);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = head;
                }
            }

            return best;
        }

        // === EL HOST REANIMA CABEZAS DENTRO DEL CARRITO (fallback) ===
        // Al pulsar la tecla en nivel, el host busca cabezas cargadas en el
        // carrito y las revive, pagando el vivo más cercano.

        private static readonly FieldInfo cartItemsField =
            AccessTools.Field(typeof(PhysGrabCart), "itemsInCart");

        /// <summary>
        /// In a level only, this revives every dead head held by another player. It charges the
        /// first player in that head's grab list, provided that player has at least cost health.
        /// Heads held by the caller are skipped, so the caller is never charged here.
        /// </summary>
        private static void AutoReviveHeldHeads(PlayerAvatar me, int cost)
        {
            if (!SemiFunc.RunIsLevel()) return;

            foreach (var head in UnityEngine.Object.FindObjectsByType<PlayerDeathHead>(
                         FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (head == null || head.playerAvatar == null || head.playerAvatar == me) continue;

                var physObj = head.GetComponent<PhysGrabObject>();
                if (physObj == null || physObj.playerGrabbing == null || physObj.playerGrabbing.Count == 0) continue;

                var holder = physObj.playerGrabbing[0]?.playerAvatar;
                if (holder == null || holder == me || holder.playerHealth == null) continue;

                int holderHealth = (int)AccessTools.Field(typeof(PlayerHealth), "health").GetValue(holder.playerHealth);
                if (holderHealth < cost) continue;

                if (!TryReviveFromHead(head)) continue;

                var steamId = SemiFunc.PlayerGetSteamID(holder);
                StatsManager.instance.SetPlayerHealth(steamId, holderHealth - cost, false);
                BetaRevive.mls.LogInfo("[xero] Reanimacion automatica al agarrar (paga quien sujeta).");
            }
        }

        /// <summary>
        /// In a level only, this reads each cart's private itemsInCart list and revives every dead
        /// head in it. It charges the nearest living player with enough health, who can be the host
        /// itself.
        /// </summary>
        private static void AutoReviveInCarts(int cost)
        {
            if (!SemiFunc.RunIsLevel()) return;

            foreach (var cart in UnityEngine.Object.FindObjectsByType<PhysGrabCart>(
                         FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (cart == null) continue;

                // itemsInCart guarda los objetos CARGADOS en el carrito
                if (!(cartItemsField.GetValue(cart) is List<PhysGrabObject> items)) continue;

                // copia: revivir puede modificar la lista
                foreach (var obj in items.ToArray())
                {
                    if (obj == null) continue;

                    var head = obj.GetComponent<PlayerDeathHead>();
                    if (head?.playerAvatar == null) continue;
                    if (!(bool)AccessTools.Field(typeof(PlayerAvatar), "deadSet").GetValue(head.playerAvatar)) continue;

                    // The payer is looked up again for every head with fresh health, so one player
                    // can pay for several heads while their health stays at or above cost.
                    var payer = FindNearestAlivePayer(head.transform.position, cost);
                    if (payer == null) continue;

                    // Read before the revive so the stored value is that payer's health minus
                    // cost.
                    int payerHealth = (int)AccessTools.Field(typeof(PlayerHealth), "health").GetValue(payer.playerHealth);

                    if (!TryReviveFromHead(head)) continue;

                    var steamId = SemiFunc.PlayerGetSteamID(payer);
                    StatsManager.instance.SetPlayerHealth(steamId, payerHealth - cost, false);
                    BetaRevive.mls.LogInfo("[xero] Reanimacion fallback: cabeza en el carrito (paga el vivo mas cercano).");
                }
            }
        }

        /// <summary>
        /// Picks the closest player who is not marked dead and whose health is at least cost;
        /// returns null when nobody can pay.
        /// </summary>
        private static PlayerAvatar FindNearestAlivePayer(Vector3 pos, int cost)
        {
            PlayerAvatar best = null;
            float bestDist = float.MaxValue;

            foreach (var avatar in SemiFunc.PlayerGetAll())
            {
                if (avatar == null || avatar.playerHealth == null) continue;
                if ((bool)AccessTools.Field(typeof(PlayerAvatar), "deadSet").GetValue(avatar)) continue;

                int health = (int)AccessTools.Field(typeof(PlayerHealth), "health").GetValue(avatar.playerHealth);
                if (health < cost) continue;

                float d = Vector3.Distance(pos, avatar.transform.position);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = avatar;
                }
            }

            return best;
        }

        private static PlayerDeathHead FindHead(int viewID)
        {
            var view = PhotonView.Find(viewID);
            if (view == null) return null;
            // The PhotonView may sit on the head itself or below it, so the parent chain is
            // searched when the view's own object lacks the component.
            return view.GetComponent<PlayerDeathHead>() ?? view.GetComponentInParent<PlayerDeathHead>();
        }

        private static PlayerAvatar FindAvatar(int viewID)
        {
            var view = PhotonView.Find(viewID);
            if (view == null) return null;
            return view.GetComponent<PlayerAvatar>() ?? view.GetComponentInParent<PlayerAvatar>();
        }

        /// <summary>
        /// Revive al avatar de la cabeza. Devuelve true si se ejecutó, false si no
        /// tocaba (sin avatar, avatar ya vivo, etc.). Corre en el host o sin conexión.
        /// </summary>
        private static bool TryReviveFromHead(PlayerDeathHead head)
        {
            if (head?.playerAvatar == null) return false;

            // Si el avatar está desactivado, se reactiva antes de revivir.
            var avatarGo = head.playerAvatar.gameObject;
            // The avatar object is activated before the deadSet check, so it stays active even
            // when the method then returns false.
            if (!avatarGo.activeInHierarchy) avatarGo.SetActive(true);

            if (!(bool)AccessTools.Field(typeof(PlayerAvatar), "deadSet").GetValue(head.playerAvatar))
                return false;

            // The head's extraction flags are set before Revive is called; afterwards health is
            // filled to maxHealth, and the avatar is placed 2 units above the head's position.
            ForceExtractionPointTrue(head);
            head.playerAvatar.Revive(false);

            var health = head.playerAvatar.playerHealth;
            int maxHealth = (int)AccessTools.Field(typeof(PlayerHealth), "maxHealth").GetValue(health);
            health.Heal(maxHealth, true);

            head.playerAvatar.transform.position =
                head.transform.position + (Vector3.up * 2.0f);

            return true;
        }

        /// <summary>
        /// Pone inExtractionPoint e inExtractionPointPrevious de la cabeza a true.
        /// Reflexión con null-check: si un campo no existe, no se toca.
        /// </summary>
        private static void ForceExtractionPointTrue(PlayerDeathHead head)
        {
            var current = typeof(PlayerDeathHead).GetField(
                "inExtractionPoint", BindingFlags.Instance | BindingFlags.NonPublic);
            if (current != null) current.SetValue(head, true);

            var previous = typeof(PlayerDeathHead).GetField(
                "inExtractionPointPrevious", BindingFlags.Instance | BindingFlags.NonPublic);
            if (previous != null) previous.SetValue(head, true);
        }
    }
}
