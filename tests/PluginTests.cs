/*
 * Drives Plugin as the host joins it, through the stand-ins' AddComponent, frames and key presses;
 * the log is read from standard output, and BugSnack's statics are reset before each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EatBloodbugs;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using State = ENT_Player.InteractType;

public class PluginTests
{
    /// <summary>
    /// Each Load deletes this file first, so a test starts from the defaults or from only the lines
    /// it passes.
    /// </summary>
    private const string ConfigPath = "BepInEx/config/eatbloodbugs.cfg";
    private readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Set as the game's database in the constructor, so prefabs that Prefab adds later in a test
    /// are visible to the plug-in.
    /// </summary>
    private readonly WKAssetDatabase assets = new WKAssetDatabase();
    /// <summary>
    /// Every Food item carries this one buff, so a test can check that the player got this very
    /// object.
    /// </summary>
    private readonly FoodBuff buff = new FoodBuff();
    private ENT_Player player;
    private ENT_Player.Hand hand;

    /// <summary>
    /// An interactable that is no entity; parented under a bug, it lets GetComponentInParent reach
    /// that bug.
    /// </summary>
    private class Lever : MonoBehaviour, IInteractable { }

    /// <summary>
    /// Statics outlive a test, so the scene, BugSnack's fields, the keyboard, Input.disabled,
    /// loading and the database are all reset here before each test runs.
    /// </summary>
    public PluginTests()
    {
        Engine.LoadEmptyScene();
        ResetBugSnack();
        Console.SetOut(log);
        Keyboard.current = new Keyboard();
        Input.disabled = false;
        CL_GameManager.loading = false;
        CL_AssetManager.database = assets;
    }

    private static void ResetBugSnack()
    {
        // The type is looked up by name because tests can't name it; clearing its statics makes
        // the plug-in look up its food again, as the lookup test relies on.
        foreach (var field in typeof(Plugin).Assembly.GetType("EatBloodbugs.BugSnack").GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            field.SetValue(null, null);
    }

    /// <summary>
    /// Loads the plug-in from a new config file, or one with these lines, then makes the game
    /// manager and the player.
    /// </summary>
    private void Load(params string[] settings)
    {
        Directory.CreateDirectory("BepInEx/config");
        File.Delete(ConfigPath);

        // Lines go under the Bloodbugs section, the one the binding test shows the settings are
        // written to.
        if (settings.Length > 0)
            File.WriteAllText(ConfigPath, "[Bloodbugs]\n" + string.Join("\n", settings));

        // AddComponent runs Plugin's Awake at once, binding the settings; the player comes after,
        // and its Awake sets ENT_Player.playerObject.
        new GameObject("BepInEx").AddComponent<Plugin>();
        new GameObject("GameManager").AddComponent<CL_GameManager>();
        player = new GameObject("Player").AddComponent<ENT_Player>();
        hand = player.hands[0];
    }

    private void Prefab(string name, HandItem item)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<Item_Object>().itemData = new ItemData { handItemAsset = item };
        assets.itemPrefabs.Add(prefab);
    }

    /// <summary>
    /// Grip is ten times heal, so Food(2) gives health 2 and grip 20.
    /// </summary>
    private HandItem_Food Food(float heal) =>
        new HandItem_Food { healAmount = heal, gripAmountAdded = heal * 10, useBuff = true, buff = buff };

    /// <summary>
    /// Only x is set, so with a hand model at the origin x is the bug's distance.
    /// </summary>
    private static DEN_Bloodbug Bug(float x = 0)
    {
        var bug = new GameObject("Bloodbug").AddComponent<DEN_Bloodbug>();
        bug.transform.position = new Vector3(x, 0, 0);
        return bug;
    }

    /// <summary>
    /// The key counts only until RunFrame clears it, so each call is one frame with the key down.
    /// </summary>
    private static void Press(string key = "V")
    {
        Engine.Press(key);
        Engine.RunFrame();
    }

    private void EatBug()
    {
        hand.holdTarget = Bug().transform;
        Press();
    }

    [Fact]
    public void LoadBindsTheSettingsAndLogs()
    {
        Load();
        var file = File.ReadAllText(ConfigPath);

        // Each line ends with a newline, as Bind writes it; these are the values the plug-in binds
        // when the file is new.
        foreach (var line in new[] { "[Bloodbugs]", "EatKey = V", "EatenLike = Item_Beans", "Heal = 1", "Grip = 15" })
            Assert.Contains(line + "\n", file);
        Assert.Contains("Loaded: hold a bloodbug and press V to eat it", log.ToString());
    }

    [Fact]
    public void GamemodeInitializeTurnsScoringOff()
    {
        Load();
        var gamemode = new M_Gamemode();
        gamemode.Initialize();
        Assert.False(gamemode.allowLeaderboardScoring);
    }

    [Fact]
    public void EatingAHeldBugGivesTheFood()
    {
        Load();
        Prefab("Item_Beans", Food(2));
        var bug = Bug();
        hand.holdTarget = bug.transform;
        Press();

        Assert.Null(hand.holdTarget);
        Assert.True(bug.dead);
        // Destroy only takes effect at the end of the frame, so the bug is gone after Press's
        // RunFrame.
        Assert.Empty(UnityEngine.Object.FindObjectsByType<DEN_Bloodbug>(FindObjectsSortMode.None));
        Assert.Equal(new[] { 2f, 20f }, new[] { player.health, player.gripStrength });
        Assert.Same(buff, Assert.Single(player.buffs));
        Assert.True(buff.initialized);
        Assert.Equal(1, player.eats);
    }

    [Fact]
    public void WithoutFoodTheHealAndGripSettingsAreGiven()
    {
        Load("Heal = 3", "Grip = 4");
        Prefab("Item_Beans", new HandItem());
        EatBug();
        Assert.Equal(new[] { 3f, 4f }, new[] { player.health, player.gripStrength });
    }

    [Fact]
    public void OnlyTheConfiguredKeyEats()
    {
        Load("EatKey = B");
        var bug = Bug();
        hand.holdTarget = bug.transform;
        // V is the default key, but with B configured it must leave the bug alive and in hand.
        Press("V");
        Assert.False(bug.dead);
        Assert.Same(bug.transform, hand.holdTarget);
        Press("B");
        Assert.True(bug.dead);
    }

    [Fact]
    public void TheHintIsLoggedOnceAndAMissLogsEachHand()
    {
        Load();
        Press();
        Assert.Contains("V pressed, but no bloodbug in hand.", log.ToString());
        Assert.Contains("Hand 0: state None, holdTarget none", log.ToString());
        Assert.Contains("Hand 1: state None, holdTarget none", log.ToString());

        hand.holdTarget = Bug().transform;
        // Two frames without a press while holding the bug; the hint must appear once, not once
        // per frame.
        Engine.RunFrame();
        Engine.RunFrame();
        Assert.Single(Regex.Matches(log.ToString(), "Holding a bloodbug in hand 0"));
    }

    [Fact]
    public void HoldTargetWinsAndOtherEntitiesArePassedOver()
    {
        Load();
        var crate = new GameObject("Crate").AddComponent<GameEntity>();
        var bugs = new[] { Bug(), Bug(), Bug(), Bug() };
        var lever = new GameObject("Lever").AddComponent<Lever>();
        // The lever sits under bug 3, so currentInteract reaches that bug only through its parent.
        lever.transform.parent = bugs[3].transform;

        // Each step puts the crate in the slots before step i and bug i and later in the rest.
        for (var i = 0; i < 4; i++)
        {
            hand.holdTarget = (i > 0 ? crate : bugs[0]).transform;
            hand.handhold = i > 1 ? crate : bugs[1];
            hand.grabTarget = i > 2 ? crate : bugs[2];
            hand.currentInteract = lever;
            Press();
            // Trace: at i = 0 holdTarget is bug 0; at i = 1 it is the crate and handhold is bug 1;
            // at i = 2 grabTarget is bug 2; at i = 3 only the lever leads to bug 3.
            Assert.Equal(bugs.Select((b, n) => n <= i), bugs.Select(b => b.dead));
        }

        Assert.False(crate.dead);
    }

    [Fact]
    public void NearbyScanTakesTheClosestLiveBugBelowTheLimitWhileGrabbingAttackingOrThrowing()
    {
        Load();
        hand.handModel = new GameObject("Hand").transform;
        // The closest bug, at 0.1, is dead and must be passed over.
        Bug(0.1f).dead = true;
        var bugs = new[] { Bug(0.95f), Bug(0.4f), Bug(0.7f), Bug(0.8f) };
        // With the state None no scan is made, so no bug dies.
        Press();
        Assert.DoesNotContain(bugs, b => b.dead);

        var states = new[] { State.Grab, State.Attack, State.Throw, State.Grab };

        for (var i = 0; i < states.Length; i++)
        {
            hand.interactState = states[i];
            Press();
            // Trace: Grab eats 0.4, Attack 0.7, Throw 0.8; the last Grab leaves 0.95 alive, so the
            // limit lies between 0.8 and 0.95.
            Assert.Equal(bugs.Select((b, n) => n > 0 && n <= i + 1), bugs.Select(b => b.dead));
        }
    }

    [Fact]
    public void OnePressEatsOnlyTheFirstHandsBug()
    {
        Load();
        var first = Bug();
        var second = Bug();
        hand.holdTarget = first.transform;
        player.hands[1].holdTarget = second.transform;
        Press();
        Assert.True(first.dead);
        Assert.False(second.dead);
    }

    [Fact]
    public void NothingIsEatenWhilePausedLoadingOrDead()
    {
        Load();
        var bug = Bug();
        hand.holdTarget = bug.transform;

        // Each condition is set alone for one press, then cleared.
        foreach (var set in new Action<bool>[] { b => CL_GameManager.gMan.isPaused = b, b => CL_GameManager.loading = b, b => player.dead = b })
        {
            set(true);
            Press();
            set(false);
            Assert.False(bug.dead);
        }

        // With all three cleared, the same held bug is eaten.
        Press();
        Assert.True(bug.dead);
    }

    [Fact]
    public void FoodIsLookedUpOnceLoadedAsEatenLikeThenBeansThenCanThenAnyFood()
    {
        Load("EatenLike = Item_Soup");
        EatBug();
        // No food exists yet, so only the Heal default of 1 is given.
        Assert.Equal(1, player.health);

        // With an empty database nothing was kept, so this eat looks again, and each later one
        // after a reset finds the next food in order once the one before it is gone.
        Prefab("Item_Rock", new HandItem());
        // Heal equals the prefab count when added: Bread 1, Can 2, Beans 3, Soup 4, with the rock
        // at index 0.
        foreach (var name in new[] { "Item_Bread", "Item_Can", "Item_Beans", "Item_Soup" })
            Prefab(name, Food(assets.itemPrefabs.Count));

        for (var heal = 4; heal > 0; heal--)
        {
            var before = player.health;
            EatBug();
            Assert.Equal(heal, player.health - before);
            // Index heal holds the food just eaten: Soup, then Beans, then Can; Bread is the last
            // one found, as the first food in the list.
            assets.itemPrefabs.RemoveAt(heal);
            ResetBugSnack();
        }
    }

    [Theory]
    [InlineData("None")]
    [InlineData("Nonsense")]
    public void EatKeyNoneOrUnknownFallsBackToV(string key)
    {
        Load("EatKey = " + key);
        EatBug();
        Assert.Equal(1, player.eats);
    }

    [Fact]
    public void WithoutKeyboardTheOldInputIsUsedUntilItThrows()
    {
        Load();
        // With no keyboard, the first eat goes through the old Input; once it throws, it is not
        // read again even after being turned back on, so one eat in all.
        Keyboard.current = null;
        EatBug();
        Input.disabled = true;
        EatBug();
        Input.disabled = false;
        EatBug();
        Assert.Equal(1, player.eats);
    }

    [Fact]
    public void AFailingFrameIsLoggedAsAWarningAndTheNextStillRuns()
    {
        Load();
        var hands = player.hands;
        // Null hands makes the frame's work throw; the warning is logged and the next frame eats
        // as usual.
        player.hands = null;
        Engine.RunFrame();
        Assert.Contains("[Warning: Eat em up] Bloodbug eating failed:", log.ToString());

        player.hands = hands;
        EatBug();
        Assert.Equal(1, player.eats);
    }
}
