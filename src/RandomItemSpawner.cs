/*
 * Spawns `amount` prefabs, each drawn at random and independently from spawnList (so repeats can
 * occur), at this object's position with no rotation when it starts; null entries are passed over.
 */
using System.Collections.Generic;
using BepInEx;
using UnityEngine;

public class RandomItemSpawner : MonoBehaviour {
    public List<GameObject> spawnList;
    public int amount;

    private void Start() {
        // This also returns on an empty list, and it keeps the retry loop in getObjectToSpawn from
        // running forever on a list holding only nulls.
        if (!spawnList.Exists(x => x != null)) return;
        for (var i = 0; i < amount; i++) {
            var number = pickNumber();
            var obj = getObjectToSpawn(number);
            if (obj != null) Instantiate(obj, transform.position, Quaternion.identity);
        }
    }

    private int pickNumber() {
        // The integer overload of Random.Range excludes its maximum, so the index runs from 0 to
        // Count - 1.
        var number = Random.Range(0, spawnList.Count);
        while (number > spawnList.Count - 1) number = Random.Range(0, spawnList.Count);
        return number;
    }

    private GameObject getObjectToSpawn(int number) {
        GameObject obj = null;
        // A null entry is redrawn, so a null in spawnList just never gets spawned.
        while (number > spawnList.Count - 1 || obj == null) {
            number = pickNumber();
            obj = spawnList[number];
        }

        return obj;
    }
}
