/*
 * When the ShopManager wakes, this attaches one ReviveManager to its GameObject, checking first so
 * repeated Awake calls never add a second one.
 */
using HarmonyLib;

namespace BetaRevive.Patches
{
	[HarmonyPatch(typeof(ShopManager))]
	internal class ShopManagerPatch
	{
		[HarmonyPatch("Awake")]
		[HarmonyPostfix]
		private static void AddReviveManager(ShopManager __instance)
		{
			if (__instance != null && __instance.gameObject.GetComponent<ReviveManager>() == null)
			{
				__instance.gameObject.AddComponent<ReviveManager>();
			}
		}
	}
}
