/*
 * After PhysGrabObject.CanInteract runs, this forces its result to true whenever the grabbing
 * player's avatar has a health component, so the game's own answer is overridden in that case.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace BetaRevive.Patches
{
    [HarmonyPatch(typeof(PhysGrabObject))]
    internal class PhysGrabObjectPatch
    {
        [HarmonyPatch("CanInteract")]
        [HarmonyPostfix]
        private static void AllowReviveInteraction(ref bool __result, PhysGrabber grabber)
        {
            if (grabber.playerAvatar?.playerHealth != null)
            {
                __result = true;
            }
        }
    }
}
