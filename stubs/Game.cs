// Stand-in for the game's own types, which can't be had here: only the members that the plug-in, the example and
// the tests use. Whoever plays the game's part builds its prefabs and calls its Awake.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour {
    public List<GameObject> m_prefabs = new List<GameObject>();

    // The game sets up its network scene here; the stand-in only gives patches a method to attach to.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class ObjectDB : MonoBehaviour {
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake() {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other) {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
    }

    public GameObject GetItemPrefab(string name) {
        return m_items.Find(item => item.name == name);
    }
}

public class ItemDrop : MonoBehaviour {
    public bool m_autoPickup = true;
    public ItemData m_itemData = new ItemData();

    public class ItemData {
        public SharedData m_shared = new SharedData();

        public enum ItemType {
            None, Material, Consumable, Customization, Utility, Misc, Hands, Ammo, Torch, Tool, Trophy, Helmet, Chest,
            Legs, Shoulder, Bow, Attach_Atgeir, Shield, TwoHandedWeapon, OneHandedWeapon
        }

        public class SharedData {
            public ItemType m_itemType;
            public bool m_useDurability;
            public int m_value;
        }
    }
}

public class Trader : MonoBehaviour {
    public List<TradeItem> m_items = new List<TradeItem>();

    public class TradeItem {
        public ItemDrop m_prefab;
        public int m_price;
        public int m_stack;
    }
}

public class StatusEffect : ScriptableObject {
    public float m_ttl;
    public float m_cooldown;
}

public class SE_Stats : StatusEffect { }

public class Aoe : MonoBehaviour { }

public class CharacterDrop : MonoBehaviour { }

public class Recipe : ScriptableObject { }
