/*
 * Each frame, this looks for a bloodbug held or touched by either of the player's hands. When the
 * configured key is pressed, it drops that bug, kills it and gives the player a food item's grip,
 * heal and buff. Update checks game state first, then reads the key through the new Input System
 * with the old Input class as a fallback, then scans the hands until one yields a bug. The food
 * item is looked up in the game's asset database and cached in static fields, and the held bug,
 * key and hand states are logged once or on a miss to help trace failures.
 */
using System;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;
using UnityEngine.InputSystem;

namespace EatBloodbugs
{
    internal static class BugSnack
    {
        /// <summary>
        /// The last bug announced in the log, so the hint is written once per bug rather than on
        /// every frame it stays in hand.
        /// </summary>
        private static GameEntity lastLogged;
        /// <summary>
        /// Set once the old Input class has thrown, after which only the new Input System is
        /// polled.
        /// </summary>
        private static bool legacyInputBroken;
        /// <summary>
        /// Makes sure the key and input system in use are logged only on the first call.
        /// </summary>
        private static bool keyboardLogged;

        public static void Update()
        {
            var player = ENT_Player.playerObject;

            // Nothing happens without a player or game manager, or while the game is paused,
            // loading or over, so a key press then is ignored.
            if (player == null || CL_GameManager.gMan == null || CL_GameManager.gMan.isPaused ||
                CL_GameManager.IsLoading() || CL_GameManager.isDead())
                return;

            // The key is read once per frame, before the loop, so both hands see the same answer.
            var pressed = EatKeyPressed();
            var eaten = false;

            for (var i = 0; i < player.hands.Length; i++)
            {
                var hand = player.hands[i];
                var bug = HeldBug(hand);

                if (bug == null)
                    continue;

                if (bug != lastLogged)
                {
                    lastLogged = bug;
                    Plugin.Log.LogInfo(string.Format(
                        "Holding a bloodbug in hand {0}: press {1} to eat it.",
                        i, Plugin.BugEatKey.Value));
                }

                // Only the first hand found holding a bug eats it; the break keeps a bug in the
                // other hand from being eaten by the same press.
                if (pressed)
                {
                    // The hand lets go before Eat kills and destroys the entity it was holding.
                    hand.DropHand(true);
                    Eat(player, bug);
                    eaten = true;
                    break;
                }
            }

            // A press with no bug in either hand logs every hand's state.
            if (pressed && !eaten)
            {
                Plugin.Log.LogInfo(Plugin.BugEatKey.Value + " pressed, but no bloodbug in hand.");
                LogHands(player);
            }
        }

        /// <summary>
        /// Returns the bloodbug linked to the hand, or null. A match is the nearest GameEntity up
        /// the parent chain of a candidate whose name contains "bloodbug", ignoring case.
        /// </summary>
        private static GameEntity HeldBug(ENT_Player.Hand hand)
        {
            if (hand == null)
                return null;

            // Everything the hand is touching or holding.
            Transform[] candidates =
            {
                hand.holdTarget,
                hand.handhold != null ? hand.handhold.transform : null,
                hand.grabTarget != null ? hand.grabTarget.transform : null,
                hand.currentInteract is Component interact && interact != null ? interact.transform : null
            };

            // Candidates are tried in order, so the hold target wins over the handhold, grab
            // target and current interaction.
            foreach (var transform in candidates)
            {
                if (transform == null)
                    continue;

                var entity = transform.GetComponentInParent<GameEntity>();

                if (entity != null && entity.name.IndexOf("bloodbug", StringComparison.OrdinalIgnoreCase) >= 0)
                    return entity;
            }

            // Otherwise the closest live bloodbug near the hand, in some interact states.
            if (!(hand.interactState == ENT_Player.InteractType.Grab ||
                  hand.interactState == ENT_Player.InteractType.Attack ||
                  hand.interactState == ENT_Player.InteractType.Throw) || hand.handModel == null)
                return null;

            GameEntity closest = null;
            // Only bugs closer than 0.9 units to the hand model count, and each closer one lowers
            // the bar; bugs at 0.7 and 0.4 leave the one at 0.4.
            var maxDistance = 0.9f;

            // Every DEN_Bloodbug in the scene is scanned whenever this fallback is reached, which
            // can be every frame.
            foreach (var bug in UnityEngine.Object.FindObjectsByType<DEN_Bloodbug>(FindObjectsSortMode.None))
            {
                if (bug == null || bug.dead)
                    continue;

                var distance = Vector3.Distance(bug.transform.position, hand.handModel.position);

                if (distance < maxDistance)
                {
                    maxDistance = distance;
                    closest = bug;
                }
            }

            return closest;
        }

        private static void LogHands(ENT_Player player)
        {
            foreach (var hand in player.hands)
            {
                if (hand == null)
                    continue;

                Plugin.Log.LogInfo(string.Format(
                    "Hand {0}: state {1}, holdTarget {2}, handhold {3}, grabTarget {4}, interact {5}",
                    hand.id, hand.interactState, Name(hand.holdTarget),
                    Name(hand.handhold != null ? hand.handhold.transform : null),
                    Name(hand.grabTarget != null ? hand.grabTarget.transform : null),
                    hand.currentInteract is Component interact && interact != null
                        ? Name(interact.transform) + " (" + interact.GetType().Name + ")" : "none"));
            }
        }

        /// <summary>
        /// Gives the transform's name plus its root's name when it has a parent, or "none" for
        /// null.
        /// </summary>
        private static string Name(Transform t)
        {
            return t == null ? "none" : t.name + (t.parent != null ? " in " + t.root.name : "");
        }

        /// <summary>
        /// True on the frame the configured key goes down. In the new Input System, an unparsable
        /// name or None falls back to V; in the old one, only a failed parse does.
        /// </summary>
        private static bool EatKeyPressed()
        {
            var keyboard = Keyboard.current;

            if (!keyboardLogged)
            {
                keyboardLogged = true;
                Plugin.Log.LogInfo("Bloodbug eat key: " + Plugin.BugEatKey.Value + (keyboard == null ? " (no keyboard in the new input system, using the old one)" : ""));
            }

            if (keyboard != null)
            {
                if (!Enum.TryParse(Plugin.BugEatKey.Value, true, out Key key) || key == Key.None)
                    key = Key.V;

                if (keyboard[key].wasPressedThisFrame)
                    return true;
            }

            if (legacyInputBroken)
                return false;

            try
            {
                if (!Enum.TryParse(Plugin.BugEatKey.Value, true, out KeyCode code))
                    code = KeyCode.V;

                return Input.GetKeyDown(code);
            }
            catch
            {
                legacyInputBroken = true;
                return false;
            }
        }

        private static HandItem_Food can;
        private static bool canLooked;

        /// <summary>
        /// Finds the food item a bloodbug counts as. While the asset database has no item prefabs,
        /// it returns null without caching, so the lookup repeats on a later eat. Once prefabs
        /// exist, the result, even null, is kept for good.
        /// </summary>
        private static HandItem_Food Can()
        {
            if (canLooked)
                return can;

            // Follows prefab, Item_Object, item data and hand item in turn, yielding null if any
            // link is missing or the hand item is not food.
            HandItem_Food FoodOf(GameObject prefab)
            {
                return prefab != null ? prefab.GetComponent<Item_Object>()?.itemData?.handItemAsset as HandItem_Food : null;
            }

            WKAssetDatabase assets;

            try
            {
                assets = CL_AssetManager.GetFullCombinedAssetDatabase();
            }
            catch
            {
                return null;
            }

            if (assets == null || assets.itemPrefabs == null || assets.itemPrefabs.Count == 0)
                return null; // not loaded yet, look again next time

            // Set before the search, so a search that finds nothing is not repeated.
            canLooked = true;

            // A bloodbug is eaten like the food the config names, then beans, then a can, then any food.
            foreach (var name in new[] { Plugin.BugFood.Value, "Item_Beans", "Item_Can" })
            {
                // A name that matches no prefab, or a prefab that is not food, leaves can null and
                // moves on to the next name.
                can = FoodOf(assets.itemPrefabs.FirstOrDefault(p => p != null && p.name == name));

                if (can != null)
                    break;
            }

            // As a last resort, takes the first food prefab in database order.
            if (can == null)
                can = assets.itemPrefabs.Select(FoodOf).FirstOrDefault(f => f != null);

            Plugin.Log.LogInfo(can == null
                ? "No canned food found: a bloodbug uses the Heal and Grip settings."
                : string.Format("A bloodbug is eaten like {0}: heal {1}, grip {2}, buff {3}.", can.name, can.healAmount, can.gripAmountAdded, can.useBuff ? "yes" : "no"));

            return can;
        }

        /// <summary>
        /// Kills and removes the bug, then gives the player the cached food's grip, heal and buff,
        /// or the configured Heal and Grip when no food was found.
        /// </summary>
        private static void Eat(ENT_Player player, GameEntity bug)
        {
            // Kill it and remove its object.
            bug.Kill("gib");

            if (bug != null && bug.gameObject != null)
                UnityEngine.Object.Destroy(bug.gameObject, 0.05f);

            // The food item it is worth, from the game's own assets (beans by default): heal, grip, the effect.
            var canned = Can();

            if (canned != null)
            {
                player.AddGripStrength(canned.gripAmountAdded, false, false);
                player.OnEat("food");
                player.Heal(canned.healAmount);

                if (canned.useBuff && canned.buff != null)
                {
                    canned.buff.Initialize();
                    player.Buff(canned.buff);
                }
            }
            else
            {
                player.Heal(Plugin.BugHeal.Value);
                player.AddGripStrength(Plugin.BugGrip.Value, false, false);
                player.OnEat("food");
            }

            Plugin.Log.LogInfo(string.Format("Ate a bloodbug ({0}, dead: {1}).", bug.GetType().Name, bug.dead));
        }
    }
}
