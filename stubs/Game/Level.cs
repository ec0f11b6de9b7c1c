/*
 * Stand-in for the game's level: LevelGenerator is made anew for each level, and the truck lobby
 * it builds is a floor and four walls of BoxColliders on layer Default, three spawn points, the
 * truck screen on a wall and one storage volume.
 */
using UnityEngine;

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;

    void Awake() => Instance = this;

    /// <summary>Builds the truck, about 6 m by 4 m inside and 2.5 m high, floor top at y 0.</summary>
    internal void BuildTruck()
    {
        Block("Floor", new Vector3(0f, -0.1f, 0f), new Vector3(6.4f, 0.2f, 4.4f));
        Block("Wall", new Vector3(3.1f, 1.25f, 0f), new Vector3(0.2f, 2.5f, 4.4f));
        Block("Wall", new Vector3(-3.1f, 1.25f, 0f), new Vector3(0.2f, 2.5f, 4.4f));
        Block("Wall", new Vector3(0f, 1.25f, 2.1f), new Vector3(6.4f, 2.5f, 0.2f));
        Block("Wall", new Vector3(0f, 1.25f, -2.1f), new Vector3(6.4f, 2.5f, 0.2f));
        for (int i = -1; i <= 1; i++) Place<SpawnPoint>(new Vector3(i, 0f, -1f));
        Place<TruckScreenText>(new Vector3(2.95f, 1.6f, 0f));
        Place<ItemVolume>(new Vector3(-2.5f, 0.5f, 1.5f));
        Generated = true;
    }

    static void Block(string name, Vector3 position, Vector3 size)
    {
        var go = new GameObject(name);
        go.transform.position = position;
        go.transform.localScale = size;
        go.AddComponent<BoxCollider>();
    }

    static void Place<T>(Vector3 position) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.position = position;
        go.AddComponent<T>();
    }
}

public class SpawnPoint : MonoBehaviour { }

public class TruckSafetySpawnPoint : MonoBehaviour
{
    public static TruckSafetySpawnPoint instance;
    void Awake() => instance = this;
}

public class TruckScreenText : MonoBehaviour
{
    public static TruckScreenText instance;
    void Awake() => instance = this;
}

public class ItemVolume : MonoBehaviour { }
