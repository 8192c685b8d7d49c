/*
 * Table-driven checks of the rules the plug-in applies: which item types pass its filter, how the
 * loot list changes with each setting, and which ObjectDB states get neither the box nor the
 * effect.
 */
using System.Linq;
using Xunit;
using static ItemDrop.ItemData.ItemType;
using static ValheimTraderLootbox.Tests.Host;

namespace ValheimTraderLootbox.Tests {
    public class RuleTests {
        [Theory]
        [InlineData(true, false, Customization, Utility, Misc, Hands, None)]
        [InlineData(false, true, Material, Consumable, Ammo, Torch, Tool, Trophy, Bow, Attach_Atgeir, Shield, TwoHandedWeapon)]
        [InlineData(false, false, Helmet, Chest, Legs, Shoulder, OneHandedWeapon)]
        [InlineData(true, true, Helmet, Chest, Legs, Shoulder, OneHandedWeapon)]
        public void IsItAllowed_ByTypeAndDurability(bool useDurability, bool allowed,
            params ItemDrop.ItemData.ItemType[] types) {
            // The rows show armour and one-handed weapons passing only with durability, Material
            // to TwoHandedWeapon passing without it, and Customization to Hands and None failing
            // with it.
            foreach (var type in types)
                Assert.Equal(allowed, Launch.isItAllowed(Item("item", type, useDurability).GetComponent<ItemDrop>()));
        }

        [Theory]
        [InlineData("{}", "Wood bee_aoe Boar bee_aoe")]
        [InlineData("{\"removeItems\": [\"Wood\"]}", "Boar bee_aoe")]
        [InlineData("{\"useBuildInExcluded\": false, \"removeItems\": [\"Wood\"]}", "SwordCheat bee_aoe Boar bee_aoe")]
        [InlineData("{\"addItems\": [\"Coins\"]}", "Wood bee_aoe bee_aoe Coins Boar bee_aoe")]
        [InlineData("{\"disableBees\": true}", "Wood Boar bee_aoe")]
        [InlineData("{\"disableAoe\": true}", "Wood bee_aoe Boar")]
        [InlineData("{\"disableMonster\": true}", "Wood bee_aoe bee_aoe")]
        [InlineData("{\"useBuildInList\": false}", "bee_aoe Boar bee_aoe")]
        public void LootList_FollowsTheSettings(string json, string expected) {
            using var host = new Host(json);
            var resin = Item("Resin", Material);
            resin.GetComponent<ItemDrop>().m_autoPickup = false;

            // Resin is built with m_autoPickup false, and SwordCheat, a durable one-hander, is
            // only expected in the list when useBuildInExcluded is false.
            var list = Launch.createLootBoxItemList(new[] {
                Item("Wood", Material), Item("SwordCheat", OneHandedWeapon, true), Item("Coins", Misc), resin,
                Prefab<CharacterDrop>("Boar"), Prefab<Aoe>("bee_aoe")
            }.ToList());

            // Names are joined in list order, so both the order and any repeats such as the two
            // bee_aoe entries are checked.
            Assert.Equal(expected, string.Join(" ", list.Select(x => x.name)));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("Amber", false)]
        [InlineData("Wood", true)]
        public void ObjectDB_IsSkipped_WhenEmptyWithoutRecipesOrWithoutAmber(string item, bool withRecipe) {
            using var host = new Host("{}");
            // Rows: no items with a recipe, Amber with no recipe, and Wood with a recipe; each
            // must leave the database without the box and without the effect.
            var objectDB = Woken(Db(withRecipe, item == null ? [] : [Item(item, Material)]));

            Assert.Null(objectDB.GetItemPrefab("haldorsGamble"));
            Assert.Empty(objectDB.m_StatusEffects);
        }
    }
}
