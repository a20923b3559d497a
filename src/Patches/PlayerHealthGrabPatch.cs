/*
 * A postfix on PlayerHealthGrab.Update that sets the patched method's result to true whenever the
 * game is in multiplayer.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace BetaRevive.Patches
{
	[HarmonyPatch(typeof(PlayerHealthGrab))]
	internal class PlayerHealthGrabPatch
	{
		[HarmonyPatch("Update")]
		[HarmonyPostfix]
		private static void PostfixUpdate(ref bool __result)
		{
			if (GameManager.Multiplayer())
			{
				__result = true;
			}
		}
	}
}
