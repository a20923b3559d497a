/*
 * Loads the plug-in, then checks that a ShopManager created afterwards carries a ReviveManager and
 * that the config binds the default cost of 20 and key h.
 */
using BetaRevive.Patches;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoadTests
{
    [Fact]
    public void LoadingThePluginPatchesTheShopAndBindsTheDefaults()
    {
        Scene.Load();
        var shop = new GameObject().AddComponent<ShopManager>();
        Assert.NotNull(shop.GetComponent<ReviveManager>());
        Assert.Equal(20, ConfigManager.hpCost.Value);
        Assert.Equal("h", ConfigManager.reviveKey.Value);
    }
}
