/*
 * Binds the two user settings into static entries read by the patches and ReviveManager: the HP
 * charged per revive (default 20) and the revive key name (default "h").
 */
using BepInEx.Configuration;

namespace BetaRevive.Patches
{
    internal class ConfigManager
    {
        public static ConfigEntry<int> hpCost;
        public static ConfigEntry<string> reviveKey;

        public static void Initialize(ConfigFile cfg)
        {
            hpCost = cfg.Bind("Ajustes de Revivir", "CostoHP", 20, "Cantidad de HP consumido al revivir.");
            reviveKey = cfg.Bind("Controles", "TeclaRevivir", "h", "Tecla utilizada para activar la resurrección.");
        }
    }
}
