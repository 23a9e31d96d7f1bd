// The start: does the host's part for the plug-in. It loads Plugin as the mod loader would, plays the game
// from one typed command a line (see README.md), runs one frame after each command, and prints what a player
// would see when it changes.
using System;
using System.Globalization;
using System.Linq;
using Photon.Pun;
using ReppoTrashBin;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

static class Program
{
    /// <summary>
    /// The last text printed for the bin and for its label; Print compares each new report with
    /// these, so a line appears only when it changes, and the first non-empty report always prints.
    /// </summary>
    private static string binShown = "", labelShown = "";

    private static void Main(string[] args)
    {
        // With both flags --host wins; with neither, the game runs as Role.Single.
        Game.Start(args.Contains("--host") ? Role.Host : args.Contains("--client") ? Role.Client : Role.Single);
        var loader = new GameObject("BepInEx_Manager");
        // Marking the loader kept lets Frames.Unload(false) spare it when a scene is unloaded.
        Object.DontDestroyOnLoad(loader);
        // AddComponent runs Plugin's Awake before it returns, so the plug-in is set up before the
        // first command is read.
        Plugin plugin = loader.AddComponent<Plugin>();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped so repeated spaces give no empty arguments; a blank line
            // skips the frame at the end of the loop.
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) continue;
            try
            {
                switch (a[0])
                {
                    case "level":
                        // The three coordinates count only when all are given: "level 2 3" has
                        // a.Length 3 and so uses 0, 0, 0.
                        Game.Level(a.Length > 3 ? Number(a[1]) : 0f, a.Length > 3 ? Number(a[2]) : 0f, a.Length > 3 ? Number(a[3]) : 0f);
                        break;
                    case "item":
                    case "valuable":
                        // Three numbers follow the name: "item Grenade 1 0 2" puts a Grenade at
                        // (1, 0, 2).
                        Vector3 at = Point(a, 2);
                        PhysGrabObject p = a[0] == "item" ? Game.Item(a[1], at) : Game.Valuable(a[1], at);
                        Console.WriteLine(a[0] + " " + a[1] + ": view ID " + p.GetComponent<PhotonView>().ViewID);
                        break;
                    case "camera":
                        Transform cam = GameDirector.instance.MainCamera.transform;
                        cam.position = Point(a, 1);
                        // Six numbers give the camera's position and then a point it looks at;
                        // "camera 0 1 0 0 1 5" gives a look direction of (0, 0, 5) and so no turn.
                        cam.localRotation = Quaternion.LookRotation(Point(a, 4) - cam.position);
                        break;
                    case "press":
                        // The press counts on the next frame, which is the one run after this
                        // command.
                        Keyboard.current.Press(a[1]);
                        break;
                    case "wait":
                        Frames.Run(Number(a[1]), Report);
                        break;
                    case "chat":
                        ChatManager.instance.chatActive = a[1] == "on";
                        break;
                    case "config":
                        plugin.Config.Set(a[1], a[2]);
                        break;
                    case "event":
                        // The arguments are the code, the sender, then values read by Value; whole
                        // numbers become ints, so "event 171 1 RTB1 2.5 0 3 90" sends 0 and 90 as
                        // ints, and a float needs a dot, as in 90.0.
                        PhotonNetwork.Deliver(byte.Parse(a[1]), int.Parse(a[2]), a.Skip(3).Select(Value).ToArray());
                        break;
                    default:
                        Console.WriteLine("unknown command: " + a[0]);
                        break;
                }
            }
            catch (Exception e)
            {
                // A missing argument or a bad number lands here; the line is reported and, as for
                // every command, a frame still runs.
                Console.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
            // Frames.Length seconds is exactly one frame, so each command is followed by one
            // Update pass and one report.
            Frames.Run(Frames.Length, Report);
        }
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    private static Vector3 Point(string[] a, int i) => new Vector3(Number(a[i]), Number(a[i + 1]), Number(a[i + 2]));

    // A whole number is an int, one with a dot a float, [1,2] an int array, "" an empty string, and
    // anything else a string in which \n is a line break.
    private static object Value(string s)
    {
        if (s == "\"\"") return "";
        // "[]" gives an empty array; a non-number such as [1,x] throws, and Main reports it.
        if (s.StartsWith("[")) return s.Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
        if (s.Contains('.') && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
        return s.Replace("\\n", "\n");
    }

    // The bin's place and its label, each printed when it changes.
    private static void Report()
    {
        TrashBin bin = Object.FindObjectsByType<TrashBin>(FindObjectsSortMode.None).FirstOrDefault();
        TextMeshPro label = bin == null ? null : Object.FindObjectsByType<TextMeshPro>(FindObjectsSortMode.None)
            .FirstOrDefault(t => t.transform.IsChildOf(bin.transform));
        Print(ref binShown, bin == null ? "Bin: none" : "Bin: at " + bin.transform.position.ToString("F2")
            + " yaw " + bin.transform.eulerAngles.y.ToString("F0", CultureInfo.InvariantCulture));
        // With no label the text is empty, which Print records but does not print, so a label that
        // comes back is printed again.
        Print(ref labelShown, label == null ? "" : !label.GetComponent<MeshRenderer>().enabled ? "Label: (hidden)"
            : "Label: " + label.text.Replace("\n", " | "));
    }

    private static void Print(ref string shown, string now)
    {
        if (now == shown) return;
        shown = now;
        if (now != "") Console.WriteLine(now);
    }
}
