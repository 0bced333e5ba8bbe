/*
 * Stand-in for the game's own classes, which are not served anywhere: the player and its hands,
 * entities and bloodbugs, the game manager, the asset database with item prefabs and food, and
 * the gamemode. They hold plain state that the host sets and the plug-in reads or raises.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GameEntity : MonoBehaviour
{
    public bool dead;

    public void Kill(string type) => dead = true;
}

public class DEN_Bloodbug : GameEntity { }

public class ENT_Player : GameEntity
{
    public static ENT_Player playerObject;

    public Hand[] hands = { new Hand { id = 0 }, new Hand { id = 1 } };
    public float health, gripStrength;
    /// <summary>
    /// How many times OnEat was called.
    /// </summary>
    public int eats;
    public readonly List<FoodBuff> buffs = new List<FoodBuff>();

    private void Awake() => playerObject = this;

    public void Heal(float amount) => health += amount;
    public void AddGripStrength(float amount, bool first, bool second) => gripStrength += amount;
    public void OnEat(string type) => eats++;
    public void Buff(FoodBuff buff) => buffs.Add(buff);

    public enum InteractType { None, Grab, Attack, Throw }

    public sealed class Hand
    {
        public int id;
        public InteractType interactState;
        public Transform holdTarget, handModel;
        public Component handhold, grabTarget;
        public IInteractable currentInteract;

        /// <summary>
        /// Lets go of all that the hand holds or touches.
        /// </summary>
        public void DropHand(bool flag)
        {
            holdTarget = null;
            handhold = grabTarget = null;
            currentInteract = null;
        }
    }
}

/// <summary>
/// What a hand can interact with; a component implements it.
/// </summary>
public interface IInteractable { }

public class CL_GameManager : MonoBehaviour
{
    public static CL_GameManager gMan;
    public static bool loading;

    public bool isPaused;

    private void Awake() => gMan = this;

    public static bool IsLoading() => loading;
    public static bool isDead() => ENT_Player.playerObject != null && ENT_Player.playerObject.dead;
}

public static class CL_AssetManager
{
    /// <summary>
    /// The asset database the game has set, or null.
    /// </summary>
    public static WKAssetDatabase database;

    public static WKAssetDatabase GetFullCombinedAssetDatabase() => database;
}

public sealed class WKAssetDatabase
{
    public List<GameObject> itemPrefabs = new List<GameObject>();
}

public class Item_Object : MonoBehaviour
{
    public ItemData itemData;
}

public sealed class ItemData
{
    public HandItem handItemAsset;
}

public class HandItem : Object { }

public sealed class HandItem_Food : HandItem
{
    public float healAmount, gripAmountAdded;
    public bool useBuff;
    public FoodBuff buff;
}

public sealed class FoodBuff
{
    public bool initialized;

    public void Initialize() => initialized = true;
}

public class M_Gamemode
{
    public bool allowLeaderboardScoring = true;

    /// <summary>
    /// The game calls it when a gamemode starts. Kept out of line, so that callers always reach
    /// Harmony's patch.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize() { }
}
