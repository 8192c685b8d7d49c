// Plays the mod loader's, the engine's and the game's part, which can't be had here: loads the plug-in, builds a
// small world and calls what they would call.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using ValheimTraderLootbox;
using static ItemDrop.ItemData.ItemType;
using Object = UnityEngine.Object;

// The game folder, which holds BepInEx/plugins/TraderGamble/gamble.json, is the working folder.
Directory.SetCurrentDirectory(args.Length > 0 ? args[0] : AppContext.BaseDirectory);

// The loader puts the plug-in on a GameObject, and the engine wakes it.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Launch>();
Message(plugin, "Awake");

// The game's prefabs, its ZNetScene and its ObjectDB.
var items = new[] {
    Item("Amber", Material, false), Item("Wood", Material, false), Item("SwordBronze", OneHandedWeapon, true),
    Item("ArmorRagsChest", Chest, false), Item("SwordCheat", OneHandedWeapon, true)
};
var scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
scene.m_prefabs.AddRange(items);
scene.m_prefabs.AddRange(new[] { Prefab<Trader>("Haldor"), Prefab<Aoe>("bee_aoe"), Prefab<CharacterDrop>("Boar") });
Message(scene, "Awake");
var objectDB = new GameObject("_GameMain").AddComponent<ObjectDB>();
objectDB.m_items.AddRange(items);
objectDB.m_recipes.Add(new Recipe());
Message(objectDB, "Awake");

foreach (var trade in Launch.findPrefab(scene.m_prefabs, "Haldor").GetComponent<Trader>().m_items)
    Console.WriteLine($"Haldor sells {trade.m_prefab.name} for {trade.m_price}, stack {trade.m_stack}");
Console.WriteLine($"ObjectDB holds the box: {ObjectDB.instance.GetItemPrefab("haldorsGamble") != null}");
foreach (var effect in ObjectDB.instance.m_StatusEffects)
    Console.WriteLine($"ObjectDB holds the effect {effect.name}: cooldown {effect.m_cooldown}, ttl {effect.m_ttl}");

// A box is used: the game spawns the registered spawner, and the engine starts it.
var spawnerPrefab = Launch.findPrefab(scene.m_prefabs, "vfx_spawn_random_item");
var spawner = Object.Instantiate(spawnerPrefab, new Vector3(10, 0, 5), Quaternion.identity);
Message(spawner.GetComponent<RandomItemSpawner>(), "Start");
foreach (var obj in Object.FindObjectsOfType<GameObject>())
    Console.WriteLine($"The world holds {obj.name} at {obj.transform.position}");

// The game quits, and the engine destroys the plug-in.
Message(plugin, "OnDestroy");

static GameObject Prefab<T>(string name) where T : Component {
    var prefab = new GameObject(name);
    prefab.AddComponent<T>();
    return prefab;
}

static GameObject Item(string name, ItemDrop.ItemData.ItemType type, bool useDurability) {
    var prefab = Prefab<ItemDrop>(name);
    prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_itemType = type;
    prefab.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurability = useDurability;
    return prefab;
}

// The engine sends its messages to private methods.
static void Message(object target, string message) {
    target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
}
