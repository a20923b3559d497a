// Plays the game's part: loads the plug-in as the loader does, sets up a level, then runs typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

// Adding the plug-in component loads it: the base constructor reads its BepInPlugin attribute for
// the log name and config path, and then the stub AddComponent sends Awake.
new GameObject().AddComponent<BetaRevive.BetaRevive>();
// The keyboard must exist before any frame runs, because each frame ends with EndFrame on
// Keyboard.current.
Keyboard.current = new Keyboard();
// The shop is made after the plug-in, as in the load test, where a ShopManager created after
// loading carries a ReviveManager.
new GameObject().AddComponent<ShopManager>();
var cart = new GameObject().AddComponent<PhysGrabCart>();
var players = new Dictionary<string, PlayerAvatar>();

string line;
while ((line = Console.ReadLine()) != null)
{
    var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (w.Length == 0) continue;
    // An unknown name gives null, which the when guards test, so such a line reaches the default
    // case.
    PlayerAvatar Player(int i) => players.GetValueOrDefault(w[i]);
    PhysGrabObject Head(PlayerAvatar p) => p.playerDeathHead.GetComponent<PhysGrabObject>();
    // Only the FormatException from the number parses is caught. A bad number throws before Spawn,
    // so no player is added.
    try
    {
        switch (w[0])
        {
            case "player" when w.Length is 2 or 3 or 5 or 6 && !players.ContainsKey(w[1]):
                // With five or six words, the last three are x y z; otherwise the player is placed
                // at the origin.
                var xyz = w.Length >= 5 ? w[^3..].Select(float.Parse).ToArray() : new float[3];
                // Only the 3- and 6-word forms carry HP, in the third word; the others get 100. So
                // "player Bob 1 2 3" gives Bob 100 HP at (1, 2, 3).
                var spawned = players[w[1]] = PlayerAvatar.Spawn(w[1], w.Length % 3 == 0 ? int.Parse(w[2]) : 100, new Vector3(xyz[0], xyz[1], xyz[2]));
                Console.WriteLine($"{w[1]} spawned: {spawned.playerHealth.Health} HP at {spawned.transform.position}");
                break;
            case "die" when w.Length == 2 && Player(1) != null:
                Player(1).Die();
                Console.WriteLine($"{w[1]} died");
                break;
            case "grab" when w.Length == 3 && Player(1) != null && Player(2) != null:
                Console.WriteLine(Player(1).physGrabber.Grab(Head(Player(2))) ? $"{w[1]} holds {w[2]}'s head" : $"{w[1]} can't hold {w[2]}'s head");
                break;
            case "drop" when w.Length == 2 && Player(1) != null:
                Player(1).physGrabber.Release();
                Console.WriteLine($"{w[1]} holds nothing");
                break;
            case "cart" when w.Length == 2 && Player(1) != null:
                Console.WriteLine(cart.Load(Head(Player(1))) ? $"{w[1]}'s head is in the cart" : $"{w[1]}'s head can't go in the cart");
                break;
            case "role" when w.Length == 2 && w[1] is "offline" or "host" or "client":
                // The first argument is true for host and client; the second is true only for
                // host.
                PhotonNetwork.SetRole(w[1] != "offline", w[1] == "host");
                Console.WriteLine($"role: {w[1]}");
                break;
            case "run" when w.Length == 2 && w[1] is "level" or "shop":
                SemiFunc.runIsShop = w[1] == "shop";
                Console.WriteLine($"run: {w[1]}");
                break;
            case "press" when w.Length == 2 && Enum.TryParse(w[1], true, out Key key):
                Keyboard.current.Press(key);
                // RunFrame lets Update see the press, then calls EndFrame on the keyboard.
                Engine.RunFrame();
                Console.WriteLine($"frame with {key} pressed");
                break;
            case "frame" when w.Length == 1:
                Engine.RunFrame();
                Console.WriteLine("frame");
                break;
            case "status" when w.Length == 1:
                foreach (var (name, p) in players)
                    Console.WriteLine($"{name}: {p.playerHealth.Health} HP, {(p.IsDead ? "dead" : "alive")}, at {p.transform.position}");
                break;
            default:
                Console.WriteLine($"unknown command or name, skipped: {line}");
                break;
        }
    }
    catch (FormatException)
    {
        Console.WriteLine($"not a number, skipped: {line}");
    }
}
