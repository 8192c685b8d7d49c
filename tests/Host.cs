/*
 * Stands in for the mod loader and the game around each test. A Host's fields create the plug-in
 * component and a fresh temporary folder. Its constructor makes that folder the working folder,
 * writes the test's settings file there and wakes the plug-in. Dispose sends OnDestroy and then
 * deletes the folder. The static helpers build prefabs, a woken ZNetScene and an ObjectDB that is
 * not yet woken, and they send the engine's private messages.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// Harmony's patches, the plug-in's settings and the working folder are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimTraderLootbox.Tests {
    /// <summary>
    /// The loader's and the game's part: the plug-in woken in a game folder of its own with the test's gamble.json
    /// (none for null), and destroyed when the test ends.
    /// </summary>
    internal sealed class Host : IDisposable {
        /// <summary>
        /// Field initializers run before the constructor body, so the component exists before the
        /// working folder changes.
        /// </summary>
        private readonly Launch plugin = new GameObject("BepInEx_Manager").AddComponent<Launch>();
        /// <summary>
        /// Each Host gets its own new, empty folder, so no test reads another test's gamble.json.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public Host(string json) {
            Directory.SetCurrentDirectory(folder);
            // With null, neither the file nor Awake is done, and the test calls Awake itself to
            // see it fail.
            if (json == null) return;
            Directory.CreateDirectory("BepInEx/plugins/TraderGamble");
            File.WriteAllText("BepInEx/plugins/TraderGamble/gamble.json", json);
            // The file is written before Awake because Awake throws an IOException when the file
            // is absent, as JobTests checks.
            Awake();
        }

        public void Awake() => Message(plugin, "Awake");

        public void Dispose() {
            Message(plugin, "OnDestroy");
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// DoNotWrapExceptions lets an exception thrown by the invoked method reach the test as
        /// itself rather than inside a TargetInvocationException, which Assert.ThrowsAny relies on.
        /// </summary>
        public static void Message(object target, string message) {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public static T Woken<T>(T component) where T : Component {
            Message(component, "Awake");
            return component;
        }

        public static ZNetScene Scene(params GameObject[] prefabs) {
            var scene = new GameObject("_ZNetScene").AddComponent<ZNetScene>();
            scene.m_prefabs.AddRange(prefabs);
            return Woken(scene);
        }

        /// <summary>
        /// The ObjectDB is left unwoken, so the test can fill it, copy into it or wake it with
        /// Woken when it chooses.
        /// </summary>
        public static ObjectDB Db(bool withRecipe, params GameObject[] items) {
            var objectDB = new GameObject("_GameMain").AddComponent<ObjectDB>();
            objectDB.m_items.AddRange(items);
            if (withRecipe) objectDB.m_recipes.Add(new Recipe());
            return objectDB;
        }

        public static GameObject Find(ZNetScene scene, string name) => Launch.findPrefab(scene.m_prefabs, name);

        public static GameObject Prefab<T>(string name) where T : Component {
            var prefab = new GameObject(name);
            prefab.AddComponent<T>();
            return prefab;
        }

        public static GameObject Item(string name, ItemDrop.ItemData.ItemType type, bool useDurability = false) {
            var prefab = Prefab<ItemDrop>(name);
            var shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            (shared.m_itemType, shared.m_useDurability) = (type, useDurability);
            return prefab;
        }
    }
}
