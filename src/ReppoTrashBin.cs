/*
 * Adds a trash bin near the charging station in each level and destroys objects dropped into it
 * after the player presses the empty key twice. Update runs every frame: it counts down the
 * on-screen message, retries the Photon event subscription, tries to spawn the bin once per second
 * until one exists, clears an expired confirmation, and handles both keys unless chat is open.
 * Only the host destroys objects. Clients send the Photon view IDs of what they scanned, HostEmpty
 * rechecks each object, and the result goes to every peer through OnDone. The host also controls
 * placement and sends the bin's position after spawning, after a move, or when a client says
 * hello. All state is kept in static fields that the frame loop and the event handler share.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using HarmonyLib;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace ReppoTrashBin
{
    [BepInPlugin("local.reppo.trashbin", "ReppoTrashBin", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Sent as the first element of every payload. OnEvent drops any event in the code range
        /// whose first element is not exactly this string.
        /// </summary>
        private const string Magic = "RTB1";
        /// <summary>
        /// Custom event codes. They must stay contiguous, because OnEvent filters them with a
        /// single range check from EvPosition to EvDone.
        /// </summary>
        private const byte EvPosition = 171;
        private const byte EvHello = 172;
        private const byte EvEmpty = 173;
        private const byte EvDone = 174;

        /// <summary>
        /// Time window in which a second press confirms. It is also how long the prompt stays on
        /// screen.
        /// </summary>
        private const float ConfirmSeconds = 5f;
        /// <summary>
        /// Maximum distance, in metres, from the camera to a point half a metre above the bin's
        /// base.
        /// </summary>
        private const float UseDistance = 3.5f;

        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<string> EmptyKey;
        internal static ConfigEntry<string> MoveKey;
        internal static ConfigEntry<bool> AllowValuables;
        internal static ConfigEntry<bool> UseCustomPosition;
        internal static ConfigEntry<float> CustomX;
        internal static ConfigEntry<float> CustomY;
        internal static ConfigEntry<float> CustomZ;
        internal static ConfigEntry<float> CustomYaw;

        /// <summary>
        /// Reflected handle to ItemAttributes.instanceName. HostEmpty skips the stats update when
        /// it is null.
        /// </summary>
        internal static FieldInfo fInstanceName;

        /// <summary>
        /// The one bin in the current level, or null. Unity's null check also reports true once the
        /// bin's object has been destroyed, so a new level triggers a respawn.
        /// </summary>
        private static TrashBin bin;
        private static bool binFromHost;
        /// <summary>
        /// Limits spawn attempts to one per second while there is no bin.
        /// </summary>
        private static float spawnCheckTimer;
        private static string message;
        private static float messageTimer;
        /// <summary>
        /// Set by a first press that found objects. It is cleared by a confirming press, an empty
        /// scan, or Time.time passing pendingUntil.
        /// </summary>
        private static bool pending;
        private static float pendingUntil;
        /// <summary>
        /// Prevents OnEvent from being added to EventReceived more than once.
        /// </summary>
        private static bool subscribed;

        /// <summary>
        /// Binds the settings in two config sections, caches the reflected field, and tries to
        /// subscribe early. If Photon is not ready yet, Update keeps retrying.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            Enabled = Config.Bind("Trash Bin", "TrashBinEnabled", true,
                "Kuka a teherautóban. A kidobást a host végzi, ezért a hostnál is be kell legyen kapcsolva.");
            EmptyKey = Config.Bind("Trash Bin", "EmptyKey", "delete",
                "Ezzel a gombbal üríted a kukát (a kuka mellett állva). Első nyomás: kérdez, második nyomás: kidobja.");
            MoveKey = Config.Bind("Trash Bin", "MoveKey", "insert",
                "Csak host: a kukát oda teszi, ahova nézel (padlóra). A következő pályákon is ott lesz.");
            AllowValuables = Config.Bind("Trash Bin", "AllowValuables", true,
                "Értéktárgyakat is ki lehet dobni (pl. hibás modolt értéktárgyakat). Kidobáskor az értékük elvész.");
            UseCustomPosition = Config.Bind("Placement", "UseCustomPosition", false,
                "A host által kijelölt helyet használja (az Insert gomb automatikusan bekapcsolja). Kikapcsolva magától keres helyet a töltő mellett.");
            CustomX = Config.Bind("Placement", "CustomOffsetX", 0f, "A kuka helye a töltőállomáshoz képest (automatikusan töltődik).");
            CustomY = Config.Bind("Placement", "CustomOffsetY", 0f, "A kuka helye a töltőállomáshoz képest (automatikusan töltődik).");
            CustomZ = Config.Bind("Placement", "CustomOffsetZ", 0f, "A kuka helye a töltőállomáshoz képest (automatikusan töltődik).");
            CustomYaw = Config.Bind("Placement", "CustomYaw", 0f, "A kuka elforgatása a töltőállomáshoz képest (automatikusan töltődik).");

            fInstanceName = AccessTools.Field(typeof(ItemAttributes), "instanceName");
            TrySubscribe();
            Log.LogInfo("Trash bin ready. Empty key = " + EmptyKey.Value + ", move key = " + MoveKey.Value);
        }

        /// <summary>
        /// Returns without setting subscribed when the client is null or throws, so Update calls it
        /// again on the next frame.
        /// </summary>
        private static void TrySubscribe()
        {
            if (subscribed) return;
            try
            {
                if (PhotonNetwork.NetworkingClient == null) return;
                PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
                subscribed = true;
            }
            catch (Exception e)
            {
                Log.LogDebug("Photon not ready yet: " + e.Message);
            }
        }

        /// <summary>
        /// If the game query throws, the local player is treated as host, so destruction and
        /// placement happen locally.
        /// </summary>
        internal static bool IsHost()
        {
            try { return SemiFunc.IsMasterClientOrSingleplayer(); }
            catch (Exception) { return true; }
        }

        /// <summary>
        /// Falls back to false, so no events are raised and OnDone treats every result as the local
        /// player's.
        /// </summary>
        private static bool IsMultiplayer()
        {
            try { return SemiFunc.IsMultiplayer(); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Replaces any current message. Update redraws it each frame until the seconds run out.
        /// </summary>
        internal static void Show(string text, float seconds)
        {
            message = text;
            messageTimer = seconds;
        }

        /// <summary>
        /// Reads the private chatActive field. Any failure counts as closed chat, so the keys keep
        /// working.
        /// </summary>
        private static bool ChatOpen()
        {
            try
            {
                if (ChatManager.instance == null) return false;
                return Traverse.Create(ChatManager.instance).Field("chatActive").GetValue<bool>();
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Trims the configured name and looks it up as a control on the current keyboard. An
        /// unknown name, a non-button control or a missing keyboard returns false instead of
        /// throwing.
        /// </summary>
        private static bool KeyPressed(ConfigEntry<string> entry)
        {
            string name = entry.Value;
            if (string.IsNullOrEmpty(name)) return false;
            var kb = Keyboard.current;
            if (kb == null) return false;
            ButtonControl key;
            try { key = kb[name.Trim()] as ButtonControl; }
            catch (Exception) { return false; }
            return key != null && key.wasPressedThisFrame;
        }

        /// <summary>
        /// For example, "Delete" becomes "DEL" and "end" becomes "END". A null setting gives an
        /// empty label.
        /// </summary>
        internal static string KeyLabel()
        {
            string k = EmptyKey.Value ?? "";
            if (k.ToLowerInvariant() == "delete") return "DEL";
            return k.ToUpperInvariant();
        }

        /// <summary>
        /// Falls back to Camera.main when the game camera is missing or access throws. The result
        /// can still be null, which callers check.
        /// </summary>
        internal static Camera MainCamera()
        {
            try
            {
                if (GameDirector.instance != null && GameDirector.instance.MainCamera != null)
                    return GameDirector.instance.MainCamera;
            }
            catch (Exception) { }
            return Camera.main;
        }

        private static bool InLevel()
        {
            try { return SemiFunc.RunIsLevel() && SemiFunc.LevelGenDone(); }
            catch (Exception) { return false; }
        }

        private void Update()
        {
            // The countdown runs before the enabled check so messages still expire. If UIFocusText
            // throws, the message is dropped instead of failing every frame.
            if (messageTimer > 0f)
            {
                messageTimer -= Time.deltaTime;
                try { SemiFunc.UIFocusText(message, Color.white, new Color(1f, 0.55f, 0f), 0.2f); }
                catch (Exception) { messageTimer = 0f; }
            }

            if (!subscribed) TrySubscribe();

            // Turning the feature off destroys the local bin. Spawning resumes once it is back on.
            if (!Enabled.Value)
            {
                if (bin != null)
                {
                    Destroy(bin.gameObject);
                    bin = null;
                }
                return;
            }

            spawnCheckTimer -= Time.deltaTime;
            if (bin == null && spawnCheckTimer <= 0f)
            {
                spawnCheckTimer = 1f;
                try { TrySpawnBin(); }
                catch (Exception e) { Log.LogWarning("Bin spawn failed: " + e.Message); }
            }

            if (bin == null) return;

            // Expiry is checked before the keys, so a press just after the timeout starts a new
            // confirmation instead of emptying the bin.
            if (pending && Time.time > pendingUntil)
            {
                pending = false;
                bin.SetConfirmList(null);
            }

            // While chat is open, key presses go to typing rather than to the bin.
            if (ChatOpen()) return;

            if (KeyPressed(EmptyKey)) OnEmptyKey();
            if (KeyPressed(MoveKey)) OnMoveKey();
        }

        /// <summary>
        /// Only a host with a saved spot uses the config offsets. Clients always search locally
        /// with FindSpot, and the host's EvPosition reply to their hello corrects the position.
        /// </summary>
        private static void TrySpawnBin()
        {
            if (!InLevel()) return;
            ChargingStation station = ChargingStation.instance;
            if (station == null) return;

            Vector3 pos;
            float yaw;
            if (IsHost() && UseCustomPosition.Value)
            {
                // The offsets are in the station's local space, so the spot follows the station
                // into every level. The yaw is added to the station's yaw.
                pos = station.transform.TransformPoint(new Vector3(CustomX.Value, CustomY.Value, CustomZ.Value));
                yaw = station.transform.eulerAngles.y + CustomYaw.Value;
                // Checks a 0.9 × 0.8 × 0.9 m box that reaches from 0.1 m to 0.9 m above the spot.
                if (Placement.BoxBlockedStatic(pos + Vector3.up * 0.5f, new Vector3(0.45f, 0.4f, 0.45f), null))
                {
                    // The saved spot is blocked - find a new one.
                    Log.LogInfo("Saved bin spot is blocked here, searching a free one.");
                    Placement.FindSpot(station.transform, out pos, out yaw);
                }
            }
            else
            {
                Placement.FindSpot(station.transform, out pos, out yaw);
            }

            bin = TrashBin.Create(pos, yaw);
            binFromHost = IsHost();
            Log.LogInfo("Trash bin placed at " + pos.ToString("F2"));

            // The host pushes its position to everyone. A client instead asks the host, which
            // replies only to that sender.
            if (!IsMultiplayer()) return;

            if (IsHost()) SendPosition(null);
            else Raise(EvHello, new object[] { Magic }, ReceiverGroup.MasterClient, null);
        }

        private void OnEmptyKey()
        {
            Camera cam = MainCamera();
            if (cam == null) return;
            // Example: a camera 1.7 m up and 2 m away horizontally gives sqrt(4 + 1.44) ≈ 2.33 m,
            // which is allowed. Beyond 10 m nothing is shown.
            float dist = Vector3.Distance(cam.transform.position, bin.transform.position + Vector3.up * 0.5f);
            if (dist > UseDistance)
            {
                if (dist < 10f) Show("Menj közelebb a kukához!", 2f);
                return;
            }

            // An empty scan also cancels any pending confirmation.
            List<PhysGrabObject> list = bin.Scan();
            if (list.Count == 0)
            {
                pending = false;
                bin.SetConfirmList(null);
                Show("A kuka üres - tegyél bele valamit, amit ki akarsz dobni.", 2.5f);
                return;
            }

            if (!pending)
            {
                pending = true;
                pendingUntil = Time.time + ConfirmSeconds;
                bin.SetConfirmList(list);
                Show("Biztosan kidobod? " + list.Count + " tárgy - nyomd meg újra: " + KeyLabel(), ConfirmSeconds);
                return;
            }

            // The confirming press uses its own fresh scan, so objects added between the two
            // presses are included.
            pending = false;
            bin.SetConfirmList(null);

            // Objects without a PhotonView are dropped here and never reach HostEmpty.
            int[] ids = ViewIds(list);
            if (IsHost())
            {
                // Passes the host's own actor number so that OnDone treats the result as the
                // host's.
                HostEmpty(ids, LocalActor());
            }
            else
            {
                Raise(EvEmpty, new object[] { Magic, ids }, ReceiverGroup.MasterClient, null);
                Show("Kuka ürítése...", 1.5f);
            }
        }

        /// <summary>
        /// Returns -1 when there is no local player or access fails. In single player OnDone treats
        /// the result as local anyway.
        /// </summary>
        private static int LocalActor()
        {
            try { return PhotonNetwork.LocalPlayer != null ? PhotonNetwork.LocalPlayer.ActorNumber : -1; }
            catch (Exception) { return -1; }
        }

        private static int[] ViewIds(List<PhysGrabObject> list)
        {
            List<int> ids = new List<int>();
            foreach (PhysGrabObject obj in list)
            {
                PhotonView view = obj != null ? obj.GetComponent<PhotonView>() : null;
                if (view != null) ids.Add(view.ViewID);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// Rechecks every ID because a client's scan may be stale. Missing views, dead or grabbed
        /// objects, and objects the bin rejects or no longer contains are skipped. A failure on one
        /// object is logged and that object is left out. A single result is sent at the end, with
        /// count 0 when nothing was removed.
        /// </summary>
        private static void HostEmpty(int[] ids, int requester)
        {
            if (bin == null || !InLevel())
            {
                SendDone(0, "", requester, "A kuka itt nem használható.");
                return;
            }

            List<string> names = new List<string>();
            foreach (int id in ids)
            {
                PhotonView view = PhotonView.Find(id);
                if (view == null) continue;
                PhysGrabObject obj = view.GetComponent<PhysGrabObject>();
                if (obj == null || obj.dead || obj.grabbed) continue;
                if (!bin.Accepts(obj) || !bin.Contains(obj)) continue;
                try
                {
                    // Track the item as removed for the stats.
                    ItemAttributes attr = obj.GetComponent<ItemAttributes>();
                    // Stats are not touched in the shop, when the reflected field is missing, or
                    // when the instance name is empty.
                    if (attr != null && fInstanceName != null && StatsManager.instance != null && !SemiFunc.RunIsShop())
                    {
                        string instanceName = fInstanceName.GetValue(attr) as string;
                        if (!string.IsNullOrEmpty(instanceName))
                            StatsManager.instance.ItemRemove(instanceName);
                    }

                    PhysGrabObjectImpactDetector detector = obj.GetComponent<PhysGrabObjectImpactDetector>();
                    if (detector != null) detector.DestroyObject(true, true);
                    else obj.DestroyPhysGrabObject();

                    // The name is recorded only if the destroy call returned without throwing.
                    names.Add(TrashBin.NameOf(obj));
                }
                catch (Exception e)
                {
                    Log.LogWarning("Could not throw away " + obj.name + ": " + e.Message);
                }
            }

            Log.LogInfo("Trash bin emptied: " + names.Count + " object(s): " + string.Join(", ", names.ToArray()));
            // Names are joined with newlines for the bin display and with commas for the log.
            SendDone(names.Count, string.Join("\n", names.ToArray()), requester, null);
        }

        /// <summary>
        /// Payload order is Magic, count, names, requester actor, error, with null strings replaced
        /// by empty ones. OnDone is also called locally because ReceiverGroup.Others excludes the
        /// sender.
        /// </summary>
        private static void SendDone(int count, string names, int requester, string error)
        {
            object[] data = new object[] { Magic, count, names ?? "", requester, error ?? "" };
            if (IsMultiplayer())
                Raise(EvDone, data, ReceiverGroup.Others, null);
            OnDone(data);
        }

        /// <summary>
        /// An error is shown only to the requester. On success every peer flashes the bin, but only
        /// the requester gets the text. Example: with requester 2 and local actor 3 in multiplayer,
        /// this peer only flashes.
        /// </summary>
        private static void OnDone(object[] data)
        {
            int count = Convert.ToInt32(data[1]);
            string names = data[2] as string;
            int requester = Convert.ToInt32(data[3]);
            string error = data[4] as string;
            bool mine = requester == LocalActor() || !IsMultiplayer();

            if (!string.IsNullOrEmpty(error))
            {
                if (mine) Show(error, 2.5f);
                return;
            }

            if (bin != null) bin.FlashDone(count, names);
            if (mine)
                Show(count > 0
                    ? "Kidobva: " + count + " tárgy."
                    : "Nem volt mit kidobni (vedd ki a kezedből, és várd meg, hogy leessen a kukába).",
                    2.5f);
        }

        /// <summary>
        /// The host aims at the floor within 6 m, ignoring the bin's own colliders and moving
        /// bodies. A surface normal y below 0.6 (steeper than about 53°) is rejected.
        /// </summary>
        private void OnMoveKey()
        {
            if (!IsHost())
            {
                Show("A kukát csak a host teheti át.", 2f);
                return;
            }
            Camera cam = MainCamera();
            ChargingStation station = ChargingStation.instance;
            if (cam == null || station == null) return;

            RaycastHit hit;
            if (!Placement.RaycastStatic(cam.transform.position, cam.transform.forward, 6f, out hit, bin.transform)
                || hit.normal.y < 0.6f)
            {
                Show("Nézz a padlóra, oda teszem a kukát (max. 6 m).", 2f);
                return;
            }

            // The bin turns toward the player. If the player stands within about 0.1 m
            // horizontally of the spot, the yaw is 0.
            Vector3 toPlayer = cam.transform.position - hit.point;
            toPlayer.y = 0f;
            float yaw = toPlayer.sqrMagnitude > 0.01f ? Quaternion.LookRotation(toPlayer.normalized).eulerAngles.y : 0f;

            bin.MoveTo(hit.point, yaw);

            // Stored as station-local offsets and a signed yaw difference, so later levels reuse
            // the spot. Example: a station yaw of 350 and a bin yaw of 10 store 20.
            Vector3 local = station.transform.InverseTransformPoint(hit.point);
            CustomX.Value = local.x;
            CustomY.Value = local.y;
            CustomZ.Value = local.z;
            CustomYaw.Value = Mathf.DeltaAngle(station.transform.eulerAngles.y, yaw);
            UseCustomPosition.Value = true;
            Show("A kuka új helye elmentve.", 2f);
            if (IsMultiplayer()) SendPosition(null);
        }

        /// <summary>
        /// Sends world position and yaw rather than offsets, so clients place the bin exactly. Null
        /// targets broadcast to all others.
        /// </summary>
        private static void SendPosition(int[] targets)
        {
            if (bin == null) return;
            Vector3 p = bin.transform.position;
            Raise(EvPosition, new object[] { Magic, p.x, p.y, p.z, bin.transform.eulerAngles.y },
                  ReceiverGroup.Others, targets);
        }

        /// <summary>
        /// TargetActors takes precedence over the receiver group. Sends are reliable, and failures
        /// are logged rather than thrown.
        /// </summary>
        private static void Raise(byte code, object[] data, ReceiverGroup group, int[] targets)
        {
            try
            {
                RaiseEventOptions opts = new RaiseEventOptions();
                if (targets != null) opts.TargetActors = targets;
                else opts.Receivers = group;
                PhotonNetwork.RaiseEvent(code, data, opts, SendOptions.SendReliable);
            }
            catch (Exception e)
            {
                Log.LogWarning("RaiseEvent failed: " + e.Message);
            }
        }

        private static void OnEvent(EventData ev)
        {
            if (ev.Code < EvPosition || ev.Code > EvDone) return;
            object[] data = ev.CustomData as object[];
            // Malformed payloads that pass this filter still get caught and logged below.
            if (data == null || data.Length == 0 || !(data[0] is string) || (string)data[0] != Magic) return;
            try
            {
                switch (ev.Code)
                {
                    case EvPosition:
                    {
                        if (IsHost()) return; // the host decides where the bin is
                        Vector3 p = new Vector3(Convert.ToSingle(data[1]), Convert.ToSingle(data[2]), Convert.ToSingle(data[3]));
                        float yaw = Convert.ToSingle(data[4]);
                        // A client with no bin yet discards the position. Its later spawn sends
                        // hello and receives the position again.
                        if (bin != null) bin.MoveTo(p, yaw);
                        binFromHost = true;
                        break;
                    }
                    case EvHello:
                        // When the host is disabled or has no bin, the client keeps the spot it
                        // found itself.
                        if (!IsHost() || !Enabled.Value || bin == null) return;
                        SendPosition(new[] { ev.Sender });
                        break;
                    case EvEmpty:
                    {
                        if (!IsHost()) return;
                        if (!Enabled.Value)
                        {
                            // Only the requesting client receives the error.
                            Raise(EvDone, new object[] { Magic, 0, "", ev.Sender, "A hostnál ki van kapcsolva a kuka." },
                                  ReceiverGroup.Others, new[] { ev.Sender });
                            return;
                        }
                        // A second element that is not an int[] is treated as an empty list, which
                        // produces a count-0 reply.
                        HostEmpty(data[1] as int[] ?? new int[0], ev.Sender);
                        break;
                    }
                    case EvDone:
                        OnDone(data);
                        break;
                }
            }
            catch (Exception e)
            {
                Log.LogWarning("Trash bin event " + ev.Code + " failed: " + e.Message);
            }
        }
    }

    /// <summary>
    /// A collider counts as static when it is not a trigger, has no attached Rigidbody, and is not
    /// under the ignored transform.
    /// </summary>
    internal static class Placement
    {
        private static bool IsStatic(Collider c, Transform ignore)
        {
            if (c == null || c.isTrigger || c.attachedRigidbody != null) return false;
            if (ignore != null && c.transform.IsChildOf(ignore)) return false;
            return true;
        }

        // Nearest static collider hit by the ray. `best` is only meaningful when something was hit,
        // so always check the return value.
        internal static bool RaycastStatic(Vector3 origin, Vector3 dir, float length, out RaycastHit best, Transform ignore)
        {
            best = new RaycastHit();
            bool hit = false;
            float bestDist = float.MaxValue;
            // RaycastAll returns hits unsorted, so the loop keeps the nearest static one and looks
            // through moving objects.
            foreach (RaycastHit h in Physics.RaycastAll(origin, dir, length, ~0, QueryTriggerInteraction.Ignore))
            {
                if (!IsStatic(h.collider, ignore)) continue;
                if (h.distance >= bestDist) continue;
                bestDist = h.distance;
                best = h;
                hit = true;
            }
            return hit;
        }

        /// <summary>
        /// Uses an axis-aligned box and returns true on the first static overlap.
        /// </summary>
        internal static bool BoxBlockedStatic(Vector3 center, Vector3 half, Transform ignore)
        {
            Collider[] cols = Physics.OverlapBox(center, half, Quaternion.identity, ~0, QueryTriggerInteraction.Ignore);
            foreach (Collider c in cols)
            {
                if (IsStatic(c, ignore)) return true;
            }
            return false;
        }

        /// <summary>
        /// Uses a horizontal radius plus a 2.5 m vertical band, so markers on other floors are
        /// ignored. Example: with radius 1, dx 0.6 and dz 0.6 give 0.72 &lt; 1, which counts as
        /// near.
        /// </summary>
        private static bool NearMarker(Vector3 p, List<Vector3> markers, float radius)
        {
            foreach (Vector3 m in markers)
            {
                float dx = m.x - p.x, dz = m.z - p.z;
                if (dx * dx + dz * dz < radius * radius && Mathf.Abs(m.y - p.y) < 2.5f) return true;
            }
            return false;
        }

        // A free spot next to the charging station: on the floor, not blocking anything,
        // away from item/enemy markers.
        internal static bool FindSpot(Transform station, out Vector3 pos, out float yaw)
        {
            // Takes the floor height from a 3 m ray cast down from 0.5 m above the station. If
            // nothing is hit, the station's own height is used.
            Vector3 c = station.position;
            RaycastHit s;
            float floorY = c.y;
            if (RaycastStatic(c + Vector3.up * 0.5f, Vector3.down, 3f, out s, null))
                floorY = s.point.y;

            // The station's forward is flattened. If the station points straight up or down, world
            // forward is used instead.
            Vector3 forward = Vector3.ProjectOnPlane(station.forward, Vector3.up);
            if (forward.sqrMagnitude < 0.01f) forward = Vector3.forward;
            forward.Normalize();

            // Positions of item volumes and spawn points are collected so the bin does not cover
            // them.
            List<Vector3> markers = new List<Vector3>();
            foreach (ItemVolume iv in UnityEngine.Object.FindObjectsByType<ItemVolume>(FindObjectsSortMode.None))
            {
                if (iv != null) markers.Add(iv.transform.position);
            }
            foreach (SpawnPoint sp in UnityEngine.Object.FindObjectsByType<SpawnPoint>(FindObjectsSortMode.None))
            {
                if (sp != null) markers.Add(sp.transform.position);
            }

            // Candidates are tried nearest distance first, then each angle in order. The first
            // pass rejects spots within 1 m of a marker, and the second pass drops that rule.
            float[] dists = new float[] { 1.4f, 1.9f, 2.5f, 3.2f };
            float[] angles = new float[] { 90f, -90f, 45f, -45f, 135f, -135f, 180f, 0f };
            Vector3 o = new Vector3(c.x, floorY, c.z);
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (float d in dists)
                {
                    foreach (float angle in angles)
                    {
                        Vector3 dir = Quaternion.AngleAxis(angle, Vector3.up) * forward;
                        Vector3 ray = o + dir * d;
                        RaycastHit h;
                        // A candidate needs nearly flat floor (normal y ≥ 0.8) within 1 m above or
                        // below it, and no more than 0.35 m from the station's floor height.
                        if (!RaycastStatic(ray + Vector3.up * 1f, Vector3.down, 2f, out h, null)) continue;
                        if (h.normal.y < 0.8f || Mathf.Abs(h.point.y - floorY) > 0.35f) continue;
                        Vector3 p = h.point;
                        // Walkable space from the station and free air for the body
                        Vector3 from = o + Vector3.up * 0.6f;
                        Vector3 to = p + Vector3.up * 0.6f;
                        // Requires a clear line at 0.6 m height from the station, a free 1.2 × 0.9
                        // × 1.2 m box, and 1.5 m of headroom.
                        if (RaycastStatic(from, (to - from).normalized, (to - from).magnitude, out h, null)) continue;
                        if (BoxBlockedStatic(p + Vector3.up * 0.5f, new Vector3(0.6f, 0.45f, 0.6f), null)) continue;
                        if (RaycastStatic(p + Vector3.up * 0.1f, Vector3.up, 1.5f, out h, null)) continue;
                        if (pass == 0 && NearMarker(p, markers, 1f)) continue;
                        pos = p;
                        Vector3 face = -dir; // the bin faces the station
                        yaw = Quaternion.LookRotation(face).eulerAngles.y;
                        return true;
                    }
                }
            }

            // Nothing found: put it beside the station.
            pos = o + Quaternion.AngleAxis(90f, Vector3.up) * forward * 1.4f;
            // The fallback spot is 1.4 m out, 90° around the vertical from the station's forward,
            // at floor height, with no checks, and faces the station. The return value is false,
            // but callers use the outputs anyway.
            yaw = Quaternion.LookRotation(-forward).eulerAngles.y;
            Plugin.Log.LogInfo("No free spot found for the trash bin, using the side of the charging station.");
            return false;
        }
    }
}
