// Stand-in for the game's own classes that the plug-in calls, plus Game: what the game does when a run
// starts (the player's role, the managers, the camera), when it generates a level (a walled floor and the
// charging station) and when it spawns an item or a valuable. Thrown-away objects, removed stats entries
// and the focus text are printed as the player would see them.
using System;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Object = UnityEngine.Object;

public enum Role { Single, Host, Client }

public static class Game
{
    public static Role Role;
    public static bool InLevel, InShop;
    private static int lastViewId = 1000;

    // A new run: the old scene is gone, and the managers and the player's camera are made; no level yet.
    public static void Start(Role role)
    {
        Frames.Unload(true);
        Role = role;
        InLevel = InShop = false;
        PhotonNetwork.LocalPlayer = role == Role.Single ? null : new Player(role == Role.Host ? 1 : 2);
        PhotonNetwork.Sent.Clear();
        var managers = new GameObject("Managers");
        Object.DontDestroyOnLoad(managers);
        managers.AddComponent<ChatManager>();
        managers.AddComponent<StatsManager>();
        var camera = new GameObject("Main Camera");
        Object.DontDestroyOnLoad(camera);
        managers.AddComponent<GameDirector>().MainCamera = camera.AddComponent<Camera>();
    }

    // A new level: a 20 m square floor walled 3 m high, with the charging station at x 0 z, turned yaw.
    public static void Level(float x, float z, float yaw)
    {
        Frames.Unload(false);
        Box("Floor", new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 20f));
        foreach (float side in new[] { -10.5f, 10.5f })
        {
            Box("Wall", new Vector3(side, 1.5f, 0f), new Vector3(1f, 3f, 22f));
            Box("Wall", new Vector3(0f, 1.5f, side), new Vector3(22f, 3f, 1f));
        }
        var station = new GameObject("Charging Station");
        station.transform.position = new Vector3(x, 0f, z);
        station.transform.localRotation = Quaternion.Euler(0f, yaw, 0f);
        station.AddComponent<ChargingStation>();
        InLevel = true;
    }

    public static GameObject Box(string name, Vector3 center, Vector3 size)
    {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.position = center;
        g.transform.localScale = size;
        return g;
    }

    // An item: the stats hold its instance name.
    public static PhysGrabObject Item(string name, Vector3 position)
    {
        PhysGrabObject p = Spawn("Item " + name, position);
        var attributes = p.gameObject.AddComponent<ItemAttributes>();
        attributes.item = new Item { itemName = name };
        attributes.instanceName = name + "/" + p.GetComponent<PhotonView>().ViewID;
        StatsManager.instance.items.Add(attributes.instanceName);
        return p;
    }

    public static PhysGrabObject Valuable(string name, Vector3 position)
    {
        PhysGrabObject p = Spawn("Valuable " + name, position);
        p.gameObject.AddComponent<ValuableObject>();
        p.gameObject.AddComponent<PhysGrabObjectImpactDetector>();
        return p;
    }

    // A 0.3 m physics cube with a network view.
    private static PhysGrabObject Spawn(string name, Vector3 position)
    {
        GameObject g = Box(name, position, new Vector3(0.3f, 0.3f, 0.3f));
        Rigidbody rb = g.AddComponent<Rigidbody>();
        g.AddComponent<PhotonView>().ViewID = ++lastViewId;
        var p = g.AddComponent<PhysGrabObject>();
        p.rb = rb;
        return p;
    }
}

public static class SemiFunc
{
    private static string focusText;
    private static float focusUntil;

    public static bool IsMultiplayer() => Game.Role != Role.Single;
    public static bool IsMasterClientOrSingleplayer() => Game.Role != Role.Client;
    public static bool RunIsLevel() => Game.InLevel;
    public static bool LevelGenDone() => Game.InLevel;
    public static bool RunIsShop() => Game.InShop;

    // The text stays for time seconds after the last call; it is printed when it appears or changes.
    public static void UIFocusText(string message, Color mainColor, Color flashColor, float time)
    {
        if (message != focusText || Time.time > focusUntil) Console.WriteLine("HUD: " + message);
        focusText = message;
        focusUntil = Time.time + time;
    }
}

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;
    public bool chatActive;
    private void Awake() => instance = this;
}

public class GameDirector : MonoBehaviour
{
    public static GameDirector instance;
    public Camera MainCamera;
    private void Awake() => instance = this;
}

public class ChargingStation : MonoBehaviour
{
    public static ChargingStation instance;
    private void Awake() => instance = this;
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public readonly HashSet<string> items = new HashSet<string>();
    private void Awake() => instance = this;

    public void ItemRemove(string instanceName)
    {
        items.Remove(instanceName);
        Console.WriteLine("Stats: removed " + instanceName);
    }
}

public class Item
{
    public string itemName;
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;
    internal string instanceName;
}

public class PhysGrabObject : MonoBehaviour
{
    public bool dead, grabbed;
    public Rigidbody rb;

    public void DestroyPhysGrabObject()
    {
        dead = true;
        Console.WriteLine("Destroyed: " + name);
        Destroy(gameObject);
    }
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    // A valuable breaks, then is gone.
    public void DestroyObject(bool effects, bool destroyRigidbody)
    {
        Console.WriteLine("Broken: " + name);
        GetComponent<PhysGrabObject>().DestroyPhysGrabObject();
    }
}

public class PhysGrabCart : MonoBehaviour { }
public class PlayerDeathHead : MonoBehaviour { }
public class EnemyRigidbody : MonoBehaviour { }
public class PlayerAvatar : MonoBehaviour { }
public class ValuableObject : MonoBehaviour { }
public class ItemVolume : MonoBehaviour { }
public class SpawnPoint : MonoBehaviour { }
