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

    public static void Load()
    {
        Engine.UnloadScene();
        PhotonNetwork.SetRole(false, false);
        SemiFunc.runIsShop = false;
        ItemInfoExtraUI.instance = new ItemInfoExtraUI();
        Keyboard.current = new Keyboard();
    }
}
