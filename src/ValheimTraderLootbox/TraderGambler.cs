/*
 * Reads gamble.json into a LootBoxConfig, loads a loot box item, a spawner prefab and a status
 * effect from an embedded asset bundle, applies the configured price and cooldown, then installs
 * Harmony patches. When a ZNetScene wakes, the patch filters its prefabs into a spawn list for the
 * spawner's RandomItemSpawner, registers both prefabs and puts the loot box into Haldor's trade
 * items. The two ObjectDB patches add the loot box and status effect once the item database is
 * populated. Awake must run first, because the patches read the static fields it fills.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace ValheimTraderLootbox {
    [BepInPlugin("brivovel.beldevio.ValheimTraderLootBox", "ValheimTraderLootBox", "1.0.1")]
    public class Launch : BaseUnityPlugin {
        /// <summary>
        /// The same id as the plugin GUID; UnpatchSelf in OnDestroy removes only the patches made
        /// under this id.
        /// </summary>
        private readonly Harmony harmony = new Harmony("brivovel.beldevio.ValheimTraderLootBox");
        private static LoadJson loadJson = new LoadJson();

        private static AssetBundle assetBundle;
        private static SE_Stats statusEffect;

        private static GameObject lootBox;
        private static GameObject spawner;

        public static LootBoxConfig lootBoxConfig;


        /// <summary>
        /// These names are matched exactly and case-sensitively in isExcludedNames, and only while
        /// useBuildInExcluded is true.
        /// </summary>
        public static string[] excludedNames = {
            "TrophyGoblinKing",
            "TrophyDragonQueen",
            "TrophyBonemass",
            "TrophyEikthyr",
            "TrophyTheElder",
            "CapeTest",
            "SledgeCheat",
            "CheatSledge",
            "SwordCheat",
            "PlayerUnarmed",
            "CapeOdin",
            "HelmetOdin",
            "TankardOdin",
            "ShieldIronSquare",
            "SwordIronFire",
            "ShieldKnight",
            "HealthUpgrade_GDKing",
            "HealthUpgrade_Bonemass",
            "StaminaUpgrade_Wraith",
            "StaminaUpgrade_Troll",
            "StaminaUpgrade_Greydwarf"
        };


        private void Awake() {
            // The config is loaded first because the price, cooldown and amount below all come
            // from it; a missing file makes ReadAllText throw, so Awake stops before patching.
            loadJson.LoadUserJson();
            lootBoxConfig = loadJson.lootBoxConfig;

            assetBundle = GetAssetBundleFromResources("haldorsgamble");

            lootBox = assetBundle.LoadAsset<GameObject>("Assets/CustomItems/Gamble/haldorsGamble.prefab");
            spawner = assetBundle.LoadAsset<GameObject>("Assets/CustomItems/Gamble/vfx_spawn_random_item.prefab");

            statusEffect = assetBundle.LoadAsset<SE_Stats>("Assets/CustomItems/Gamble/LootBox.asset");


            // The item's own value and the trade price at item.m_price both take lootBoxPrice.
            lootBox.GetComponent<ItemDrop>().m_itemData.m_shared.m_value = lootBoxConfig.lootBoxPrice;


            // Both the effect's cooldown and its lifetime take coolDown.
            statusEffect.m_cooldown = lootBoxConfig.coolDown;
            statusEffect.m_ttl = lootBoxConfig.coolDown;

            harmony.PatchAll();
        }

        private void OnDestroy() {
            harmony.UnpatchSelf();
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        public static class ZNetScene_Awake_Patch {
            /// <summary>
            /// As a prefix, this puts the spawner and loot box into m_prefabs before the original
            /// Awake body runs.
            /// </summary>
            public static void Prefix(ZNetScene __instance) {
                if (__instance == null) return;

                var prefabList = __instance.m_prefabs;

                // The list is built before spawner and lootBox are added, so neither can end up in
                // it.
                var lootList = createLootBoxItemList(prefabList);
                // The spawner prefab outlives each scene, so the component is added only once, but
                // amount and spawnList are reset on every call.
                if (spawner.GetComponent<RandomItemSpawner>() == null) spawner.AddComponent<RandomItemSpawner>();
                spawner.GetComponent<RandomItemSpawner>().amount = lootBoxConfig.amount;
                spawner.GetComponent<RandomItemSpawner>().spawnList = lootList;

                __instance.m_prefabs.Add(spawner);
                __instance.m_prefabs.Add(lootBox);

                var haldorPrefab = findPrefab(prefabList, "Haldor");

                var trader = haldorPrefab.GetComponent<Trader>();
                var item = new Trader.TradeItem();

                item.m_prefab = lootBox.GetComponent<ItemDrop>();
                item.m_price = lootBoxConfig.lootBoxPrice;
                item.m_stack = 1;

                // Haldor's prefab outlives each ZNetScene: an earlier Awake's entry is replaced.
                trader.m_items.RemoveAll(x => x.m_prefab == item.m_prefab);
                trader.m_items.Add(item);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        public static class ObjectDB_CopyOtherDB_Patch {
            public static void Postfix() {
                // Runs after CopyOtherDB, and skips the add while the database is still empty.
                if (!IsObjectDBValid()) return;

                ObjectDB.instance.m_items.Add(lootBox);
                ObjectDB.instance.m_StatusEffects.Add(statusEffect);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static class ObjectDB_Awake_Patch {
            public static void Postfix() {
                if (!IsObjectDBValid()) return;

                ObjectDB.instance.m_items.Add(lootBox);
                ObjectDB.instance.m_StatusEffects.Add(statusEffect);
            }
        }

        private static bool IsObjectDBValid() {
            // Valid only when an instance exists, has items and recipes, and resolves the "Amber"
            // prefab.
            return !(ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0 ||
                     ObjectDB.instance.m_recipes.Count == 0 || ObjectDB.instance.GetItemPrefab("Amber") == null);
        }

        public static AssetBundle GetAssetBundleFromResources(string filename) {
            var assembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource name ends with filename.
            var resourceName = assembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            // The stream is disposed as soon as LoadFromStream returns.
            using (var stream = assembly.GetManifestResourceStream(resourceName))
                return AssetBundle.LoadFromStream(stream);
        }

        public static bool isItAllowed(ItemDrop itemDrop) {
            // Types not checked below return false; Material, Consumable, Ammo, Torch, Tool and
            // Trophy always pass.
            var type = itemDrop.m_itemData.m_shared.m_itemType;
            if (type == ItemDrop.ItemData.ItemType.Customization || type == ItemDrop.ItemData.ItemType.Utility ||
                type == ItemDrop.ItemData.ItemType.Misc || type == ItemDrop.ItemData.ItemType.Hands)
                return false;

            if (type == ItemDrop.ItemData.ItemType.Material || type == ItemDrop.ItemData.ItemType.Consumable)
                return true;

            if (type == ItemDrop.ItemData.ItemType.Ammo || type == ItemDrop.ItemData.ItemType.Torch ||
                type == ItemDrop.ItemData.ItemType.Tool || type == ItemDrop.ItemData.ItemType.Trophy) return true;

            if (type == ItemDrop.ItemData.ItemType.Helmet || type == ItemDrop.ItemData.ItemType.Chest ||
                type == ItemDrop.ItemData.ItemType.Legs || type == ItemDrop.ItemData.ItemType.Shoulder) {
                // Armour passes only if it uses durability; for example, a Helmet with
                // m_useDurability false is refused.
                if (!itemDrop.m_itemData.m_shared.m_useDurability) return false;
                return true;
            }

            if (type == ItemDrop.ItemData.ItemType.Bow || type == ItemDrop.ItemData.ItemType.Attach_Atgeir ||
                type == ItemDrop.ItemData.ItemType.Shield || type == ItemDrop.ItemData.ItemType.TwoHandedWeapon ||
                type == ItemDrop.ItemData.ItemType.OneHandedWeapon) {
                // Among weapons, only OneHandedWeapon also needs durability; bows, atgeirs,
                // shields and two-handed weapons pass regardless.
                if (type == ItemDrop.ItemData.ItemType.OneHandedWeapon && !itemDrop.m_itemData.m_shared.m_useDurability)
                    return false;
                return true;
            }

            return false;
        }

        public static bool isExcludedNames(string name) {
            // removeItems is checked before the built-in names, and a match in either one excludes
            // the name.
            if (lootBoxConfig.removeItems.Count > 0)
                foreach (var obj in lootBoxConfig.removeItems)
                    if (name == obj)
                        return true;

            if (lootBoxConfig.useBuildInExcluded)
                foreach (var excludedName in excludedNames)
                    if (name == excludedName)
                        return true;

            return false;
        }

        /// <summary>
        /// One prefab can be added several times, so the list acts as weights for
        /// RandomItemSpawner. For example, with bees enabled, each allowed auto-pickup item adds
        /// itself and one more bee_aoe. If bee_aoe is missing, beePrefab is null and the spawner
        /// skips those entries.
        /// </summary>
        public static List<GameObject> createLootBoxItemList(List<GameObject> prefabList) {
            var addList = new List<GameObject>();
            var beePrefab = findPrefab(prefabList, "bee_aoe");
            foreach (var obj in prefabList) {
                // An excluded name skips every branch below, including addItems and monsters.
                if (isExcludedNames(obj.name)) continue;

                // AoE prefabs are those with "_aoe" in the name and an Aoe component.
                if (obj.name.Contains("_aoe") && obj.GetComponent<Aoe>() != null && !lootBoxConfig.disableAoe)
                    addList.Add(obj);

                var itemDrop = obj.GetComponent<ItemDrop>();

                // Only auto-pickup items are considered, and isItAllowed decides by item type.
                if (itemDrop != null && itemDrop.m_autoPickup)
                    if (isItAllowed(itemDrop)) {
                        if (lootBoxConfig.useBuildInList) addList.Add(itemDrop.gameObject);
                        if (!lootBoxConfig.disableBees) addList.Add(beePrefab);
                    }


                // addItems entries are added even when useBuildInList is false or isItAllowed
                // would refuse them; only exclusion beats them.
                if (lootBoxConfig.addItems.Count > 0)
                    foreach (var item in lootBoxConfig.addItems)
                        if (obj.name == item) {
                            if (!lootBoxConfig.disableBees) addList.Add(beePrefab);
                            addList.Add(obj);
                        }


                // Any prefab with a CharacterDrop component counts as a monster here.
                if (!lootBoxConfig.disableMonster && obj.GetComponent<CharacterDrop>()) addList.Add(obj);
            }


            Debug.LogWarning("Item Lootbox list: " + addList.Count);

            return addList;
        }

        public static GameObject findPrefab(List<GameObject> prefabs, string name) {
            // Returns the first exact name match, or null if nothing matches.
            return prefabs.Find(x => x.name == name);
        }
    }

    internal class LoadJson {
        public LootBoxConfig lootBoxConfig;

        public void LoadUserJson() {
            // The path is resolved from the current working directory, not from the plugin's
            // location.
            var json = File.ReadAllText(Directory.GetCurrentDirectory() + "/BepInEx/plugins/TraderGamble/gamble.json");

            // LitJson fills only the keys present in the JSON, so omitted settings keep the
            // defaults in LootBoxConfig.
            lootBoxConfig = LitJson.JsonMapper.ToObject<LootBoxConfig>(json);
        }
    }


    public class LootBoxConfig {
        public List<string> addItems = new List<string>();
        /// <summary>
        /// The number of spawns each spawner makes.
        /// </summary>
        public int amount = 1;
        public int coolDown = 1;
        public bool disableAoe = false;
        public bool disableBees = false;

        public bool disableMonster = false;
        public int lootBoxPrice = 1;
        public List<string> removeItems = new List<string>();
        /// <summary>
        /// With both flags true, the built-in exclusions and the built-in item selection apply
        /// unless the JSON turns them off.
        /// </summary>
        public bool useBuildInExcluded = true;
        public bool useBuildInList = true;
    }
}
