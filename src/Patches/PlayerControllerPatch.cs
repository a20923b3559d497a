/*
 * After every PlayerController FixedUpdate, this records whether the local controller is
 * physically grabbing a dead player's head. It publishes the result through two static fields read
 * by the cart prompt and by ReviveManager.
 */
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;


namespace BetaRevive.Patches
{
    [HarmonyPatch(typeof(PlayerController))]
    internal class PlayerControllerPatch
    {
        public static PlayerDeathHead grabHead = null;
        public static bool isGrab = false;

        [HarmonyPatch("FixedUpdate")]
        [HarmonyPostfix]
        private static void PlayerGrabHeadPatch(PlayerController __instance)
        {
            if (__instance is { physGrabActive: true })
            {
                if (__instance.physGrabObject != null)
                {
                    var head = __instance.physGrabObject.GetComponent<PlayerDeathHead>();

                    if (head?.playerAvatar != null)
                    {
                        // When the head is released, only isGrab is cleared and grabHead keeps the
                        // last head, so readers must check isGrab before using it.
                        grabHead = head;
                        isGrab = true;
                        return;
                    }
                }
            }

            isGrab = false;
        }
    }
}
