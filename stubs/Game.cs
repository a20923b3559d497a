// Stand-in for the game's own classes that the mod calls, with driver calls for what the game does by itself:
// a player's spawn and death, a grab and a release, a cart's load, and where the run is.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Players, grabbers, carts and heads find each other only through scene searches that include
/// inactive objects, so a dead player's disabled body still counts in SemiFunc.PlayerGetAll and
/// StatsManager.SetPlayerHealth. Spawn gives each player the next numeric steamID and an owner
/// actor number equal to the player count including itself, so the first player is actor 1, and
/// only that first player gets the PlayerController. Die hides the body and shows the head where
/// the body stood. Revive first clears every grab and cart entry holding that head, then hides the
/// head again.
/// </summary>
public class PlayerAvatar : MonoBehaviour
{
    private static long lastSteamID = 76561197960265728;
    private string playerName;
    private bool deadSet;
    internal string steamID;
    public PlayerHealth playerHealth;
    public PhotonView photonView;
    public PhysGrabber physGrabber;
    public PlayerDeathHead playerDeathHead;

    public bool IsDead => deadSet;

    public void Revive(bool revivedByTruck)
    {
        deadSet = false;
        var head = playerDeathHead.GetComponent<PhysGrabObject>();
        foreach (var grabber in head.playerGrabbing.ToArray()) grabber.Release();
        foreach (var cart in FindObjectsByType<PhysGrabCart>(FindObjectsInactive.Include, FindObjectsSortMode.None)) cart.Unload(head);
        playerDeathHead.gameObject.SetActive(false);
    }

    // Driver: aparece un jugador con su salud, su agarre, su vista (de un actor propio) y su cabeza (oculta). El primero es el local.
    public static PlayerAvatar Spawn(string name, int health, Vector3 position)
    {
        var body = new GameObject();
        body.transform.position = position;
        var avatar = body.AddComponent<PlayerAvatar>();
        avatar.playerName = name;
        avatar.steamID = (++lastSteamID).ToString();
        avatar.photonView = body.AddComponent<PhotonView>();
        avatar.photonView.OwnerActorNr = SemiFunc.PlayerGetAll().Count;
        avatar.playerHealth = body.AddComponent<PlayerHealth>();
        avatar.playerHealth.Health = health;
        avatar.physGrabber = body.AddComponent<PhysGrabber>();
        avatar.physGrabber.playerAvatar = avatar;

        var head = new GameObject();
        head.AddComponent<PhotonView>();
        head.AddComponent<PhysGrabObject>();
        avatar.playerDeathHead = head.AddComponent<PlayerDeathHead>();
        avatar.playerDeathHead.playerAvatar = avatar;
        head.SetActive(false);

        if (FindObjectsByType<PlayerController>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length == 0)
            new GameObject().AddComponent<PlayerController>().playerAvatarScript = avatar;
        return avatar;
    }

    // Driver: muere; su cabeza aparece donde estaba y el cuerpo se desactiva.
    public void Die()
    {
        deadSet = true;
        playerHealth.Health = 0;
        physGrabber.Release();
        playerDeathHead.transform.position = transform.position;
        playerDeathHead.gameObject.SetActive(true);
        gameObject.SetActive(false);
    }
}

public class PlayerHealth : MonoBehaviour
{
    private int health;
    private int maxHealth = 100;

    public int Health { get => health; internal set => health = value; }

    public void Heal(int healAmount, bool effect) => health = Math.Min(maxHealth, health + healAmount);
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    public bool physGrabActive;
    public PhysGrabObject physGrabObject;

    private void Awake() => instance = this;

    private void FixedUpdate()
    {
        physGrabObject = playerAvatarScript.physGrabber.grabbedObject;
        physGrabActive = physGrabObject != null;
    }
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public PhysGrabObject grabbedObject;

    // Driver: agarra un objeto visible; false si no se puede.
    public bool Grab(PhysGrabObject target)
    {
        if (!gameObject.activeInHierarchy || !target.gameObject.activeInHierarchy) return false;
        Release();
        grabbedObject = target;
        target.playerGrabbing.Add(this);
        return true;
    }

    public void Release()
    {
        grabbedObject?.playerGrabbing.Remove(this);
        grabbedObject = null;
    }
}

public class PhysGrabObject : MonoBehaviour
{
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
}

public class PhysGrabCart : MonoBehaviour
{
    private List<PhysGrabObject> itemsInCart = new List<PhysGrabObject>();

    private void Update() { }

    // Driver: carga un objeto visible en el carrito; false si no se puede.
    public bool Load(PhysGrabObject item)
    {
        if (!item.gameObject.activeInHierarchy) return false;
        if (!itemsInCart.Contains(item)) itemsInCart.Add(item);
        return true;
    }

    internal void Unload(PhysGrabObject item) => itemsInCart.Remove(item);
}

public class PlayerDeathHead : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
#pragma warning disable CS0169 // los pone el mod por reflexión
    private bool inExtractionPoint;
    private bool inExtractionPointPrevious;
#pragma warning restore CS0169
}

public class PlayerHealthGrab : MonoBehaviour { }

public class ShopManager : MonoBehaviour
{
    private void Awake() { }
}

public static class SemiFunc
{
    // Driver: dónde está la partida (nivel o tienda).
    public static bool runIsShop;

    public static bool RunIsShop() => runIsShop;
    public static bool RunIsLevel() => !runIsShop;
    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;

    public static List<PlayerAvatar> PlayerGetAll() =>
        UnityEngine.Object.FindObjectsByType<PlayerAvatar>(FindObjectsInactive.Include, FindObjectsSortMode.None).ToList();
}

public class StatsManager
{
    public static StatsManager instance = new StatsManager();

    public void SetPlayerHealth(string playerSteamID, int health, bool setInShop)
    {
        foreach (var player in SemiFunc.PlayerGetAll().Where(p => p.steamID == playerSteamID))
            player.playerHealth.Health = health;
    }
}

public class ItemInfoExtraUI
{
    public static ItemInfoExtraUI instance = new ItemInfoExtraUI();
    public string lastText;
    public Color lastColor;

    public void ItemInfoText(string message, Color color)
    {
        lastText = message;
        lastColor = color;
        Console.WriteLine($"[UI {color}] {message}");
    }
}

public class GameManager
{
    public static bool Multiplayer() => PhotonNetwork.IsConnected;
}
