/*
 * Shows the revive prompt in the item-info UI. It runs after every PhysGrabCart Update, so the
 * text is rewritten each frame while a cart exists outside the shop. The grab state comes from
 * PlayerControllerPatch's static fields, and the cost and key come from ConfigManager. Nothing is
 * revived here: the text only mirrors the conditions ReviveManager checks when the key is pressed.
 */
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace BetaRevive.Patches
{
    [HarmonyPatch(typeof(PhysGrabCart))]
    internal class PhysGrabCartPatch
    {
        [HarmonyPatch("Update")]
        [HarmonyPostfix]
        private static void DisplayText()
        {
            // While the local player holds a dead head, this branch always returns, so the
            // host-assist text below only appears when not holding one.
            if (!SemiFunc.RunIsShop()
                && PlayerControllerPatch.isGrab)
            {
                object playerName =
                    AccessTools.Field(typeof(PlayerAvatar), "playerName")
                        .GetValue(PlayerControllerPatch.grabHead.playerAvatar);

                PlayerHealth playerHealth =
                    PlayerController.instance.playerAvatarScript.playerHealth;

                // Health is a private field, so it is read by reflection, the same way
                // ReviveManager reads it before charging.
                int currentHealth =
                    (int)AccessTools.Field(typeof(PlayerHealth), "health")
                        .GetValue(playerHealth);

                int costoHP = ConfigManager.hpCost.Value;
                string teclaCfg = ConfigManager.reviveKey.Value;

                // With health 15 and a cost of 20, the red warning shows instead of the prompt,
                // matching ReviveManager, which refuses the revive in that case.
                if (currentHealth < costoHP)
                {
                    ItemInfoExtraUI.instance.ItemInfoText(
                        $"Tu HP está por debajo de {costoHP}",
                        Color.red
                    );
                    return;
                }

                ItemInfoExtraUI.instance.ItemInfoText(
                    $"Pulsa [{teclaCfg}] para revivir a {playerName} usando {costoHP} HP",
                    new Color(0.2f, 0.8f, 0.1f)
                );
                return;
            }

            // Fuera del shop: el host ve la ayuda aunque no esté agarrando la cabeza.
            if (!SemiFunc.RunIsShop() && (!PhotonNetwork.IsConnected || PhotonNetwork.IsMasterClient))
            {
                PlayerAvatar myAvatar = PlayerController.instance?.playerAvatarScript;
                if (myAvatar != null)
                {
                    // Host or offline only: this names the nearest head another player is holding,
                    // the same head ReviveManager picks as its second choice when the key is
                    // pressed.
                    PlayerDeathHead assisted = ReviveManager.FindAssistedHead(myAvatar);
                    if (assisted?.playerAvatar != null)
                    {
                        object playerName =
                            AccessTools.Field(typeof(PlayerAvatar), "playerName")
                                .GetValue(assisted.playerAvatar);

                        int costoHP = ConfigManager.hpCost.Value;
                        string teclaCfg = ConfigManager.reviveKey.Value;

                        ItemInfoExtraUI.instance.ItemInfoText(
                            $"Pulsa [{teclaCfg}] para revivir a {playerName} usando {costoHP} HP",
                            new Color(0.2f, 0.8f, 0.1f)
                        );
                    }
                }
            }
        }
    }
}
