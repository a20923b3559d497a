/*
 * Plugin entry point that BepInEx starts. Awake first stores the logger for the static users
 * elsewhere. It then binds the config entries before any patch is applied, so patched code that
 * reads ConfigManager finds them already set. Finally it applies the Harmony patch classes one by
 * one.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using BetaRevive.Patches;

namespace BetaRevive
{
    [BepInPlugin("xero.BetaRevive", "REPO Beta Revive", "1.2.0")]
    public class BetaRevive : BaseUnityPlugin
    {
        private readonly Harmony harmony = new Harmony("xero.BetaRevive");
        internal static ManualLogSource mls;

        private static BetaRevive Instance;

        private void Awake()
        {
            // The first instance to wake keeps the slot; a later one still patches but does not
            // replace it.
            if (Instance == null) Instance = this;
            mls = Logger;

            ConfigManager.Initialize(Config);

            mls.LogInfo("[xero] Ultimate Revive Inited.");
            harmony.PatchAll(typeof(BetaRevive));
            harmony.PatchAll(typeof(ShopManagerPatch));
            harmony.PatchAll(typeof(PlayerControllerPatch));
            harmony.PatchAll(typeof(PhysGrabCartPatch));
        }
    }
}
