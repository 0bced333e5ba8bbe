/*
 * Does the host's part on the stand-ins of stubs/: like BepInEx, it adds Plugin to a GameObject;
 * like the game, it sets up a player holding a bloodbug, beans in the asset database and a
 * gamemode, runs a frame, presses the key named by the first argument (else V) for one more frame
 * and prints what the player got, what became of the bug and whether scoring is on.
 */
using System;
using EatBloodbugs;
using UnityEngine;
using UnityEngine.InputSystem;

// The loader: Awake binds the settings in BepInEx/config/eatbloodbugs.cfg and applies the patches.
new GameObject("BepInEx").AddComponent<Plugin>();

// The game: a keyboard, a game manager, a player with a bloodbug in the first hand, beans in the
// asset database, and a gamemode that starts the run.
Keyboard.current = new Keyboard();
new GameObject("GameManager").AddComponent<CL_GameManager>();
var player = new GameObject("Player").AddComponent<ENT_Player>();
var bug = new GameObject("Bloodbug").AddComponent<DEN_Bloodbug>();
player.hands[0].holdTarget = bug.transform;

var beans = new GameObject("Item_Beans");
beans.AddComponent<Item_Object>().itemData = new ItemData
{
    handItemAsset = new HandItem_Food { name = "Beans", healAmount = 20, gripAmountAdded = 30, useBuff = true, buff = new FoodBuff() }
};
CL_AssetManager.database = new WKAssetDatabase { itemPrefabs = { beans } };

var gamemode = new M_Gamemode();
gamemode.Initialize();

Engine.RunFrame();
Engine.Press(args.Length > 0 ? args[0] : "V");
Engine.RunFrame();

Console.WriteLine("Player: health {0}, grip {1}, buffs {2}", player.health, player.gripStrength, player.buffs.Count);
Console.WriteLine("Bloodbug: in hand {0}, dead {1}, gone from the scene {2}", player.hands[0].holdTarget != null, bug.dead, bug == null);
Console.WriteLine("Gamemode: allowLeaderboardScoring {0}", gamemode.allowLeaderboardScoring);
