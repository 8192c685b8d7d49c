// Stand-in for the Unity engine, which can't be had here: only the members that the plug-in, the example and the
// tests call. It calls no Awake, Start or OnDestroy by itself: whoever plays the engine's part calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public class Object {
        private static readonly List<GameObject> world = new List<GameObject>();

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => obj is not null;

        // Puts a new GameObject with copies of the original's components into the world.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var source = original as GameObject;
            var copy = new GameObject(source.name);
            foreach (var component in source.components) copy.Attach((Component)component.MemberwiseClone());

            copy.transform.position = position;
            world.Add(copy);
            return copy as T;
        }

        public static T[] FindObjectsOfType<T>() where T : Object {
            return world.Select(obj => obj as T ?? obj.GetComponent<T>()).Where(found => found != null).ToArray();
        }
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) {
            this.name = name;
        }

        public Transform transform { get; } = new Transform();

        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type) {
            return Attach((Component)Activator.CreateInstance(type));
        }

        internal Component Attach(Component component) {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name {
            get => gameObject.name;
            set => gameObject.name = value;
        }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object { }

    public class Transform {
        public Vector3 position;
    }

    public struct Vector3 {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Quaternion {
        public static Quaternion identity => new Quaternion();
    }

    public static class Random {
        private static readonly System.Random random = new System.Random();

        // From min to max - 1; min when the range is empty.
        public static int Range(int min, int max) {
            return max > min ? random.Next(min, max) : min;
        }
    }

    public static class Debug {
        public static void LogWarning(object message) {
            Console.WriteLine(message);
        }
    }

    // A text bundle: a line an asset, its path, then its type and, for a GameObject, its components.
    public class AssetBundle : Object {
        private readonly Dictionary<string, string[]> assets = new Dictionary<string, string[]>();

        public static AssetBundle LoadFromStream(Stream stream) {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 1 && !line.StartsWith("#")) bundle.assets[words[0]] = words.Skip(1).ToArray();
                }

            return bundle;
        }

        // A new object, named after the asset's file; null for a path that the bundle doesn't list.
        public T LoadAsset<T>(string path) where T : Object {
            if (!assets.TryGetValue(path, out var words)) return null;

            var assetName = Path.GetFileNameWithoutExtension(path);
            if (words[0] != nameof(GameObject)) {
                var asset = (Object)Activator.CreateInstance(Type.GetType(words[0], true));
                asset.name = assetName;
                return (T)asset;
            }

            var gameObject = new GameObject(assetName);
            foreach (var component in words.Skip(1)) gameObject.AddComponent(Type.GetType(component, true));
            return gameObject as T;
        }
    }
}
