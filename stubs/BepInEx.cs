// Stand-in for the BepInEx mod loader, which can't be had here: the plug-in base class and its attribute.
using System;
using UnityEngine;

namespace BepInEx {
    public class BaseUnityPlugin : MonoBehaviour { }

    public class BepInPlugin : Attribute {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }
}
