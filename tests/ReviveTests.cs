/*
 * Drives whole revive cases through the Scene helpers and checks health, death state and hint text
 * after each key press or frame. Offline, the holder of a dead player's head pays. As host, heads
 * that others hold or that lie in the cart are revived and paid for by someone who can pay. A
 * client's request reaches the host as event 199, and the host must ignore malformed requests.
 */
using System.IO;
using BepInEx.Configuration;
using BetaRevive.Patches;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Scene;

public class ReviveTests
{
    class Recorder : IOnEventCallback
    {
        public EventData Last;
        public void OnEvent(EventData photonEvent) => Last = photonEvent;
    }

    [Fact]
    public void TheHeldHeadIsRevivedOfflineAndNothingBelowTheCost()
    {
        Load();
        var ana = Spawn("Ana");
        var bob = Dead("Bob", 5);
        ana.physGrabber.Grab(Head(bob));
        Press(Key.H);
        Assert.False(bob.IsDead);
        Assert.Equal(100, bob.playerHealth.Health);
        Assert.Equal(new Vector3(5, 2, 0), bob.transform.position);
        // Both private extraction flags are read by reflection and are expected to be true after
        // the revive.
        Assert.True((bool)AccessTools.Field(typeof(PlayerDeathHead), "inExtractionPoint").GetValue(bob.playerDeathHead));
        Assert.True((bool)AccessTools.Field(typeof(PlayerDeathHead), "inExtractionPointPrevious").GetValue(bob.playerDeathHead));
        // The holder pays the default cost: 100 - 20 = 80.
        Assert.Equal(80, ana.playerHealth.Health);

        // Ana now has one HP below the cost of 20, so Cy must stay dead and Ana must keep 19.
        SetHealth(ana, 19);
        var cy = Dead("Cy");
        ana.physGrabber.Grab(Head(cy));
        Press(Key.H);
        Assert.True(cy.IsDead);
        Assert.Equal(19, ana.playerHealth.Health);
    }

    [Fact]
    public void TheHintIsGreenAtTheCostRedBelowAndNoneInTheShop()
    {
        Load();
        var ana = Spawn("Ana");
        ana.physGrabber.Grab(Head(Dead("Bob")));
        Engine.RunFrame();
        Assert.Equal("Pulsa [h] para revivir a Bob usando 20 HP", ItemInfoExtraUI.instance.lastText);
        Assert.Equal(new Color(0.2f, 0.8f, 0.1f), ItemInfoExtraUI.instance.lastColor);

        SetHealth(ana, 19);
        Engine.RunFrame();
        Assert.Equal("Tu HP está por debajo de 20", ItemInfoExtraUI.instance.lastText);
        Assert.Equal(Color.red, ItemInfoExtraUI.instance.lastColor);

        // The text is cleared so that the absence of any hint in the shop shows as null.
        ItemInfoExtraUI.instance.lastText = null;
        SemiFunc.runIsShop = true;
        Engine.RunFrame();
        Assert.Null(ItemInfoExtraUI.instance.lastText);
    }

    [Fact]
    public void TheHostRevivesHeadsOthersHoldAndPaysWhenTheHolderCannot()
    {
        Load(true, true);
        var ana = Spawn("Ana");
        var bob = Spawn("Bob", 50, 3);
        var dee = Spawn("Dee", 10);
        var cy = Dead("Cy");
        bob.physGrabber.Grab(Head(cy));
        Press(Key.H);
        Assert.False(cy.IsDead);
        Assert.Equal(30, bob.playerHealth.Health);
        // Bob, the holder, pays 50 - 20 = 30; Ana, the first player spawned, is untouched.
        Assert.Equal(100, ana.playerHealth.Health);

        bob.Die();
        dee.physGrabber.Grab(Head(bob));
        Engine.RunFrame();
        Assert.Equal("Pulsa [h] para revivir a Bob usando 20 HP", ItemInfoExtraUI.instance.lastText);
        Press(Key.H);
        Assert.False(bob.IsDead);
        // Dee holds the head but has only 10 HP, so the cost falls on Ana: 100 - 20 = 80, and Dee
        // stays at 10.
        Assert.Equal(10, dee.playerHealth.Health);
        Assert.Equal(80, ana.playerHealth.Health);
    }

    [Fact]
    public void TheHostRevivesHeadsInTheCartPaidByTheNearestWhoCanPay()
    {
        var cart = Load(true, true);
        var ana = Spawn("Ana");
        var bob = Spawn("Bob", 19, -10);
        var cy = Dead("Cy", 2);
        var dee = Dead("Dee", -9);
        cart.Load(Head(cy));
        cart.Load(Head(dee));
        Press(Key.H);
        Assert.False(cy.IsDead);
        Assert.False(dee.IsDead);
        // Bob lies nearest Dee's head (-10 against -9) but has 19 HP, below the cost, so Ana pays
        // for both heads: 100 - 2 × 20 = 60.
        Assert.Equal(60, ana.playerHealth.Health);
        Assert.Equal(19, bob.playerHealth.Health);
    }

    [Fact]
    public void TheClientsRequestReachesTheHostWhoRevivesAndCharges()
    {
        Load(true, false);
        var ana = Spawn("Ana");
        var bob = Dead("Bob");
        ana.physGrabber.Grab(Head(bob));
        var recorder = new Recorder();
        PhotonNetwork.AddCallbackTarget(recorder);
        Press(Key.H);
        // A client only sends the request, so Bob is still dead at this point.
        Assert.True(bob.IsDead);

        // Switching to host is expected to deliver the recorded request, which revives Bob and
        // charges Ana.
        PhotonNetwork.SetRole(true, true);
        PhotonNetwork.RemoveCallbackTarget(recorder);
        Assert.Equal(199, recorder.Last.Code);
        // The payload holds the head's view ID, the requester's view ID and the cost.
        Assert.Equal(new object[] { bob.playerDeathHead.GetComponent<PhotonView>().ViewID, ana.photonView.ViewID, 20 }, recorder.Last.CustomData);
        Assert.False(bob.IsDead);
        Assert.Equal(80, ana.playerHealth.Health);
    }

    [Fact]
    public void TheHostIgnoresBadOrRepeatedRequests()
    {
        Load(true, true);
        var ana = Spawn("Ana");
        var cy = Spawn("Cy");
        var bob = Dead("Bob");
        int head = bob.playerDeathHead.GetComponent<PhotonView>().ViewID, me = ana.photonView.ViewID;
        void Send(byte code, params object[] data) =>
            PhotonNetwork.RaiseEvent(code, data, new RaiseEventOptions { Receivers = ReceiverGroup.MasterClient }, SendOptions.SendReliable);

        // Each of these requests is rejected: a wrong event code, a missing field, a name in place
        // of a view ID, a negative cost, a cost of 200, and Cy named as payer though Ana sends it.
        Send(198, head, me, 20);
        Send(199, head, me);
        Send(199, head, "Ana", 20);
        Send(199, head, me, -20);
        Send(199, head, me, 200);
        Send(199, head, cy.photonView.ViewID, 20);
        Assert.True(bob.IsDead);
        Assert.Equal(100, ana.playerHealth.Health);
        Assert.Equal(100, cy.playerHealth.Health);

        // After a zero-cost request followed by a valid one, Bob must be alive and Ana charged
        // exactly once, 20 HP.
        Send(199, head, me, 0);
        Send(199, head, me, 20);
        Assert.False(bob.IsDead);
        Assert.Equal(80, ana.playerHealth.Health);
    }

    [Fact]
    public void TheSettingsComeFromTheConfigFile()
    {
        string path = Path.Combine("BepInEx", "config", "otra.cfg");
        try
        {
            foreach (var key in new[] { "hola", "j" })
            {
                Load();
                // The file raises the cost to 30 and sets the key to hola, which names no key, or
                // to j.
                File.WriteAllLines(path, new[] { "[Ajustes de Revivir]", "CostoHP = 30", "[Controles]", "TeclaRevivir = " + key });
                ConfigManager.Initialize(new ConfigFile(path));
                var ana = Spawn("Ana");
                var bob = Dead("Bob");
                ana.physGrabber.Grab(Head(bob));
                Press(Key.H);
                Press(Key.J);
                // H no longer revives once the key comes from the file. Only j revives, costing
                // Ana 100 - 30 = 70.
                Assert.Equal(key == "j", !bob.IsDead);
                Assert.Equal(key == "j" ? 70 : 100, ana.playerHealth.Health);
            }
        }
        finally
        {
            // Restores the plug-in's own config file so that later tests see the default cost and
            // key.
            ConfigManager.Initialize(new ConfigFile(Path.Combine("BepInEx", "config", "xero.BetaRevive.cfg")));
        }
    }
}
