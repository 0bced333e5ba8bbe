/*
 * Registers the mod with BepInEx, binds its four settings under the Bloodbugs section, applies
 * every Harmony patch in the assembly and runs the bloodbug logic each frame.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace EatBloodbugs
{
    [BepInPlugin("eatbloodbugs", "Eat em up", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Shared logger set in Awake and used by BugSnack.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log;

        /// <summary>
        /// BugSnack reads these when needed. EatKey is parsed as a key name, and EatenLike must
        /// equal an item prefab's name.
        /// </summary>
        internal static ConfigEntry<string> BugEatKey;
        internal static ConfigEntry<string> BugFood;
        internal static ConfigEntry<float> BugHeal;
        internal static ConfigEntry<float> BugGrip;

        private void Awake()
        {
            Log = Logger;

            BugEatKey = Config.Bind("Bloodbugs", "EatKey", "V", "Key that eats the bloodbug you are holding (a key name such as V, B, G).");
            BugFood = Config.Bind("Bloodbugs", "EatenLike", "Item_Beans", "The food item a bloodbug is eaten like (its heal, grip and effect).");
            BugHeal = Config.Bind("Bloodbugs", "Heal", 1f, "Health from a bloodbug if the food in EatenLike is not found.");
            BugGrip = Config.Bind("Bloodbugs", "Grip", 15f, "Grip from a bloodbug if the food in EatenLike is not found.");

            // This picks up NoLeaderboardPatch, which turns off leaderboard scoring.
            new Harmony("eatbloodbugs").PatchAll(typeof(Plugin).Assembly);

            Log.LogInfo("Loaded: hold a bloodbug and press " + BugEatKey.Value + " to eat it (leaderboard scores are off while the mod is installed).");
        }

        private void Update()
        {
            try
            {
                // An exception in any frame is logged and swallowed, so later frames still run.
                BugSnack.Update();
            }
            catch (System.Exception e)
            {
                Log.LogWarning("Bloodbug eating failed: " + e.Message);
            }
        }
    }
}
