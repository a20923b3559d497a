/*
 * Replaces PlayerDeathHead.CanBeRevived: the prefix sets the result to true and returns false, so
 * the game's own check never runs.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace BetaRevive.Patches
{
    [HarmonyPatch(typeof(PlayerDeathHead))]
	internal class PlayerDeathHeadPatch
	{
        [HarmonyPatch("CanBeRevived")]
        [HarmonyPrefix]
        private static bool OverrideReviveCheck(ref bool __result)
        {
            __result = true;
            return false;
        }
	}
}
