/*
 * Each test starts a Host with its own gamble.json, plays the game's steps and checks what the
 * plug-in left behind. It covers the box and status effect in the ObjectDB, Haldor's trade entry,
 * the spawner's settings, the objects spawned on Start, and unpatching on OnDestroy.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData.ItemType;
using static ValheimTraderLootbox.Tests.Host;

namespace ValheimTraderLootbox.Tests {
    public class JobTests {
        [Fact]
        public void Awake_CarriesTheSettingsToTheBoxAndItsEffect() {
            // Only the price and the cooldown are set, so the last assertion shows the defaults
            // taken for the other settings.
            using var host = new Host("{\"lootBoxPrice\": 250, \"coolDown\": 60}");
            var objectDB = Woken(Db(true, Item("Amber", Material)));

            var box = objectDB.GetItemPrefab("haldorsGamble").GetComponent<ItemDrop>();
            Assert.Equal(250, box.m_itemData.m_shared.m_value);
            var effect = Assert.IsType<SE_Stats>(Assert.Single(objectDB.m_StatusEffects));
            // The single coolDown of 60 is expected in both the effect's cooldown and its ttl.
            Assert.Equal((60f, 60f), (effect.m_cooldown, effect.m_ttl));
            Assert.Equal((1, true, true), (Launch.lootBoxConfig.amount, Launch.lootBoxConfig.useBuildInExcluded,
                Launch.lootBoxConfig.useBuildInList));
        }

        [Fact]
        public void Awake_WithoutGambleJson_ThrowsBeforePatching() {
            using var host = new Host(null);
            // ThrowsAny also accepts subclasses of IOException, such as a missing-file or
            // missing-folder error.
            Assert.ThrowsAny<IOException>(host.Awake);

            // A woken scene still holding only Haldor shows that nothing was added, so no patch is
            // in place.
            Assert.Single(Scene(Prefab<Trader>("Haldor")).m_prefabs);
        }

        [Fact]
        public void ZNetSceneAwake_HaldorSellsTheBoxOnce_AndTheSpawnerGetsTheLootList() {
            using var host = new Host("{\"lootBoxPrice\": 250, \"amount\": 3}");
            var haldor = Prefab<Trader>("Haldor");
            // A world loaded again wakes a new ZNetScene with the same Haldor prefab.
            Scene(haldor);
            var scene = Scene(haldor, Item("Wood", Material));

            var trade = Assert.Single(haldor.GetComponent<Trader>().m_items);
            // The trade must point at the box prefab in the scene, at price 250 and stack 1.
            Assert.Equal((Find(scene, "haldorsGamble"), 250, 1), (trade.m_prefab.gameObject, trade.m_price, trade.m_stack));
            var spawner = Find(scene, "vfx_spawn_random_item").GetComponent<RandomItemSpawner>();
            Assert.Equal(3, spawner.amount);
            // With no bee_aoe prefab in the game, the bee entry is null.
            Assert.Equal(new[] { "Wood", null }, spawner.spawnList.Select(x => x?.name));
        }

        [Fact]
        public void ObjectDB_GetsTheBoxAndEffect_WhenACopyFillsAnEmptyOne() {
            using var host = new Host("{}");
            // Woken while empty, the database gets nothing, and only the later copy with Amber and
            // a recipe brings the box and effect.
            var empty = Woken(Db(false));
            Assert.Null(empty.GetItemPrefab("haldorsGamble"));
            empty.CopyOtherDB(Db(true, Item("Amber", Material)));
            Assert.NotNull(empty.GetItemPrefab("haldorsGamble"));
            Assert.Equal("LootBox", Assert.Single(empty.m_StatusEffects).name);
        }

        [Fact]
        public void OpeningABox_DropsAmountObjectsFromTheListAtItsSpot_SkippingNullBees() {
            // The list from this scene is Wood plus a null bee entry, so all 20 objects are
            // expected to be Wood.
            using var host = new Host("{\"amount\": 20}");
            var scene = Scene(Prefab<Trader>("Haldor"), Item("Wood", Material));
            var position = new Vector3(3, 1, 2);
            var spawner = Object.Instantiate(Find(scene, "vfx_spawn_random_item"), position, Quaternion.identity);

            // The world list is static and shared by all tests, so only what appears after this
            // snapshot counts as spawned.
            var before = Object.FindObjectsOfType<GameObject>();
            Message(spawner.GetComponent<RandomItemSpawner>(), "Start");

            var spawned = Object.FindObjectsOfType<GameObject>().Except(before).ToList();
            Assert.Equal(20, spawned.Count);
            // Every spawned object is expected at the spawner's own position (3, 1, 2).
            Assert.All(spawned, x => Assert.Equal(("Wood", position), (x.name, x.transform.position)));
        }

        [Fact]
        public void OnDestroy_UnpatchesTheGame() {
            // The Host is woken and at once destroyed, so any patch left in place would show in
            // the scene below.
            new Host("{}").Dispose();

            var scene = Scene(Prefab<Trader>("Haldor"));
            Assert.Single(scene.m_prefabs);
            Assert.Empty(Find(scene, "Haldor").GetComponent<Trader>().m_items);
        }
    }
}
