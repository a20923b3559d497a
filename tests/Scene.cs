using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

// Carga el plug-in una sola vez, como el cargador, y abre una escena nueva para cada prueba.
static class Scene
{
    static Scene()
    {
        if (Directory.Exists("BepInEx")) Directory.Delete("BepInEx", true);
        new GameObject().AddComponent<global::BetaRevive.BetaRevive>();
    }

    // Un nivel con teclado, la tienda (que recibe el ReviveManager del mod) y un carrito.
    public static PhysGrabCart Load(bool connected = false, bool host = false)
    {
        Engine.UnloadScene();
        PhotonNetwork.SetRole(false, false);
        PhotonNetwork.SetRole(connected, host);
        SemiFunc.runIsShop = false;
        ItemInfoExtraUI.instance = new ItemInfoExtraUI();
        Keyboard.current = new Keyboard();
        new GameObject().AddComponent<ShopManager>();
        return new GameObject().AddComponent<PhysGrabCart>();
    }

    public static PlayerAvatar Spawn(string name, int health = 100, float x = 0) => PlayerAvatar.Spawn(name, health, new Vector3(x, 0, 0));

    public static PlayerAvatar Dead(string name, float x = 0)
    {
        var player = Spawn(name, 100, x);
        player.Die();
        return player;
    }

    public static PhysGrabObject Head(PlayerAvatar player) => player.playerDeathHead.GetComponent<PhysGrabObject>();

    public static void SetHealth(PlayerAvatar player, int health) =>
        StatsManager.instance.SetPlayerHealth(SemiFunc.PlayerGetSteamID(player), health, false);

    public static void Press(Key key)
    {
        Keyboard.current.Press(key);
        Engine.RunFrame();
    }
}
