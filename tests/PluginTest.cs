using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using ReppoTrashBin;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the plug-in as the example does: the loader's object with Plugin added, frames from the engine
// stand-in, the level and items from the game's, keys and events handed in through theirs.
public abstract class PluginTest : IDisposable
{
    protected const string ConfigPath = "BepInEx/config/local.reppo.trashbin.cfg";
    protected static readonly Vector3 InBin = new Vector3(1.4f, 0.3f, 0f);
    private readonly StringWriter output = new StringWriter();
    protected Plugin plugin;

    protected PluginTest()
    {
        Console.SetOut(output);
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
    }

    // Runs out the plug-in's timers, so that the next test starts clean.
    public void Dispose() => Frames.Run(6f);

    protected string Output => output.ToString();

    // A run in that role; with a level, the bin stands at (1.4, 0, 0) and the camera is beside it.
    protected void Start(Role role, bool level = true)
    {
        Game.Start(role);
        var loader = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(loader);
        plugin = loader.AddComponent<Plugin>();
        Look(InBin);
        if (level) NewLevel(0f, 0f, 0f);
    }

    protected static void NewLevel(float x, float z, float yaw)
    {
        Game.Level(x, z, yaw);
        Frames.Run(1.1f);
    }

    protected static void Look(Vector3 at, float fromZ = 0f)
    {
        Transform cam = GameDirector.instance.MainCamera.transform;
        cam.position = new Vector3(0f, 1.6f, fromZ);
        cam.localRotation = Quaternion.LookRotation(at - cam.position);
    }

    protected static void Press(string key)
    {
        Keyboard.current.Press(key);
        Frames.Run(0.4f);
    }

    protected static TrashBin Bin => Object.FindObjectsByType<TrashBin>(FindObjectsSortMode.None).SingleOrDefault();
    protected static string BinAt => Bin.transform.position.ToString("F2");
    protected static TextMeshPro Label => Object.FindObjectsByType<TextMeshPro>(FindObjectsSortMode.None).Single();
    protected static (byte code, object[] data, RaiseEventOptions options) LastSent => PhotonNetwork.Sent.Last();
}
