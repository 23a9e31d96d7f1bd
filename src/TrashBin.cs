/*
 * Builds a box-shaped trash bin in the scene out of primitive parts and keeps a floating label
 * above it that shows what the bin currently holds. A bin is made through Create, which runs Build
 * once and stores the label references that LateUpdate later uses. Scan finds loose grabbable
 * objects inside the bin volume, using Accepts to filter them by kind and Contains to check their
 * position. Outside code can switch the label to a confirmation list with SetConfirmList, or to a
 * short result message with FlashDone. Both calls reset lastCount, so the next LateUpdate tick
 * redraws the text.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ReppoTrashBin
{
    public partial class TrashBin : MonoBehaviour
    {
        /// <summary>
        /// Local-space dimensions in metres. Wall centres sit at Inner/2 + Wall/2 = 0.45 + 0.025 =
        /// 0.475 from the middle, so each wall's inner face lines up exactly with the edge of the
        /// Inner span.
        /// </summary>
        private const float Inner = 0.9f, Height = 0.75f, Wall = 0.05f;

        private TMP_Text label;
        private MeshRenderer labelRenderer;
        /// <summary>
        /// -1 is never a real count, so setting it forces the next scan to rewrite the label.
        /// </summary>
        private int lastCount = -1;
        private float scanTimer;
        /// <summary>
        /// Reused on every Scan to avoid allocating new collections; seen holds instance IDs so
        /// that an object with several colliders is counted once.
        /// </summary>
        private readonly List<PhysGrabObject> found = new List<PhysGrabObject>();
        private readonly HashSet<int> seen = new HashSet<int>();

        /// <summary>
        /// Yaw is the only rotation applied, so the bin always stands upright; MoveTo uses the same
        /// convention.
        /// </summary>
        public static TrashBin Create(Vector3 pos, float yaw)
        {
            var g = new GameObject("ReppoTrashBin");
            g.transform.position = pos;
            g.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            var tb = g.AddComponent<TrashBin>();
            tb.Build();
            return tb;
        }

        private void Build()
        {
            Material bin = null;
            Material rim = null;

            float half = Inner / 2f + Wall / 2f;

            // Bottom
            bin = Part("Bottom", new Vector3(0f, 0.03f, 0f), new Vector3(1f, 0.06f, 1f), ref bin,
                new Color(0.13f, 0.14f, 0.16f), true);
            // Walls (front, back, left, right)
            Part("Front", new Vector3(0f, Height / 2f, half), new Vector3(1f, Height, Wall), ref bin, Color.black, true);
            Part("Back", new Vector3(0f, Height / 2f, -half), new Vector3(1f, Height, Wall), ref bin, Color.black, true);
            Part("Left", new Vector3(-half, Height / 2f, 0f), new Vector3(Wall, Height, Inner), ref bin, Color.black, true);
            Part("Right", new Vector3(half, Height / 2f, 0f), new Vector3(Wall, Height, Inner), ref bin, Color.black, true);

            // Top rim
            float rimY = Height + 0.02f;
            rim = Part("RimFront", new Vector3(0f, rimY, half), new Vector3(1.02f, Wall, 0.07f), ref rim,
                new Color(1f, 0.55f, 0f), false);
            Part("RimBack", new Vector3(0f, rimY, -half), new Vector3(1.02f, Wall, 0.07f), ref rim, Color.black, false);
            Part("RimLeft", new Vector3(-half, rimY, 0f), new Vector3(0.07f, Wall, Inner), ref rim, Color.black, false);
            Part("RimRight", new Vector3(half, rimY, 0f), new Vector3(0.07f, Wall, Inner), ref rim, Color.black, false);

            // Label
            var lbl = new GameObject("Label");
            // The label is parented without keeping world position, so its local offset puts it
            // 0.12 above the top of the walls (0.87 local).
            lbl.transform.SetParent(transform, false);
            lbl.transform.localPosition = new Vector3(0f, Height + 0.12f, 0f);
            var tm = lbl.AddComponent<TextMeshPro>();
            var gameFont = FindGameFont();
            if (gameFont != null) tm.font = gameFont;
            tm.fontSize = 1.4f;
            tm.textWrappingMode = TextWrappingModes.NoWrap;
            tm.alignment = TextAlignmentOptions.Bottom;
            // With the pivot at the bottom edge and bottom alignment, extra lines grow upward,
            // away from the bin, instead of sinking into it.
            tm.rectTransform.pivot = new Vector2(0.5f, 0f);
            tm.rectTransform.sizeDelta = new Vector2(3f, 2f);
            tm.color = new Color(1f, 0.8f, 0.4f);
            tm.text = "KUKA";
            label = tm;
            labelRenderer = lbl.GetComponent<MeshRenderer>();
        }

        // A pályán leggyakrabban használt TMP font;
        // ha nincs, a TMP alap fontja.
        private static TMP_FontAsset FindGameFont()
        {
            var counts = new Dictionary<TMP_FontAsset, int>();
            TMP_FontAsset best = null;
            int bestCount = 0;
            try
            {
                // Counts every TMP_Text in the scene by font. Only a strictly higher count
                // replaces the current best, so on a tie the font that reached that count first
                // wins.
                var all = UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None);
                foreach (var t in all)
                {
                    if (t == null || t.font == null) continue;
                    counts.TryGetValue(t.font, out int c);
                    c++;
                    counts[t.font] = c;
                    if (c > bestCount)
                    {
                        bestCount = c;
                        best = t.font;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any exception is swallowed. If nothing is found, the TMP default is tried; the
            // method may still return null, in which case Build leaves the component's own font in
            // place.
            if (best == null)
            {
                try
                {
                    best = TMP_Settings.defaultFontAsset;
                }
                catch (Exception)
                {
                }
            }
            return best;
        }

        public void MoveTo(Vector3 pos, float yaw)
        {
            transform.position = pos;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        }

        internal bool Accepts(PhysGrabObject p)
        {
            // The order matters: carts, death heads, enemies and anything under a player are
            // rejected before the ItemAttributes check, so they are refused even if they also
            // carry item attributes. Valuables are accepted only when the config flag is on.
            if (p == null || p.dead) return false;
            if (p.GetComponent<PhysGrabCart>() != null) return false;
            if (p.GetComponent<PlayerDeathHead>() != null) return false;
            if (p.GetComponent<EnemyRigidbody>() != null) return false;
            if (p.GetComponentInParent<PlayerAvatar>() != null) return false;
            if (p.GetComponent<ItemAttributes>() != null) return true;
            return Plugin.AllowValuables.Value && p.GetComponent<ValuableObject>() != null;
        }

        internal bool Contains(PhysGrabObject p)
        {
            // Uses the rigidbody's centre of mass when one exists, which works better for objects
            // whose pivot is off-centre.
            var pos = p.rb != null ? p.rb.worldCenterOfMass : p.transform.position;
            var r = transform.InverseTransformPoint(pos);
            // The bounds are converted to bin-local space, so rotation does not matter. The limits
            // are ±0.55 on x and z, and -0.05 to 1.10 on y, which is a little looser than the
            // overlap box used in Scan.
            float lim = Inner / 2f + 0.1f;
            return Mathf.Abs(r.x) <= lim && Mathf.Abs(r.z) <= lim && r.y >= -0.05f && r.y <= Height + 0.35f;
        }

        public List<PhysGrabObject> Scan()
        {
            found.Clear();
            seen.Clear();
            var center = transform.TransformPoint(new Vector3(0f, 0.05f + Height / 2f, 0f));
            // The box half-extents are (0.43, 0.475, 0.43) around a local centre at y 0.425, so it
            // spans y -0.05 to 0.9. The mask -1 covers all layers, and trigger colliders are
            // ignored.
            var half = new Vector3(Inner / 2f - 0.02f, Height / 2f + 0.1f, Inner / 2f - 0.02f);
            foreach (var c in Physics.OverlapBox(center, half, transform.rotation, -1, QueryTriggerInteraction.Ignore))
            {
                var rb = c.attachedRigidbody;
                if (rb == null) continue;
                var p = rb.GetComponent<PhysGrabObject>();
                if (p == null) p = rb.GetComponentInParent<PhysGrabObject>();
                if (p == null || !seen.Add(p.GetInstanceID())) continue;
                // Objects that are currently held are skipped, so items in a player's hand are
                // never listed.
                if (p.grabbed) continue;
                if (!Accepts(p)) continue;
                if (!Contains(p)) continue;
                found.Add(p);
            }
            // A copy is returned because found is cleared on the next call.
            return new List<PhysGrabObject>(found);
        }

        public static string NameOf(PhysGrabObject p)
        {
            var a = p.GetComponent<ItemAttributes>();
            if (a != null && a.item != null && !string.IsNullOrEmpty(a.item.itemName)) return a.item.itemName;
            string n = p.gameObject.name.Replace("(Clone)", "").Trim();
            // The lengths 9 and 5 are the lengths of the prefixes being removed.
            if (n.StartsWith("Valuable ")) n = n.Substring(9);
            if (n.StartsWith("Item ")) n = n.Substring(5);
            return n;
        }

        private List<string> confirmNames;
        private float doneUntil;
        private string doneText;

        public void SetConfirmList(List<PhysGrabObject> list)
        {
            if (list == null)
            {
                confirmNames = null;
                lastCount = -1;
                return;
            }
            confirmNames = new List<string>();
            foreach (var p in list) if (p != null) confirmNames.Add(NameOf(p));
            lastCount = -1;
        }

        public void FlashDone(int count, string names)
        {
            doneUntil = Time.time + 3f;
            // A count of zero leaves doneText empty. LateUpdate skips empty text, so the normal
            // count display returns at once.
            doneText = count > 0 ? "Kidobva:\n" + names : "";
            lastCount = -1;
        }

        private void LateUpdate()
        {
            var cam = Plugin.MainCamera();
            if (cam == null || label == null) return;

            // Ha messze van a kamerától, nem rendereljük
            var to = cam.transform.position - label.transform.position;
            // Compares squared distance to avoid a square root; 100 is 10 m squared.
            bool show = to.sqrMagnitude < 100f; // 10 m
            if (labelRenderer != null && labelRenderer.enabled != show) labelRenderer.enabled = show;
            if (!show) return;
            to.y = 0f;
            // The vertical part of the vector is dropped so the label only turns around the y
            // axis. The direction is negated because TMP text reads correctly when its forward
            // axis points away from the viewer.
            if (to.sqrMagnitude > 0.001f)
                label.transform.rotation = Quaternion.LookRotation(-to.normalized);

            // Label updates and physics scans run at most once every 0.3 s, not every frame.
            scanTimer -= Time.deltaTime;
            if (scanTimer > 0f) return;
            scanTimer = 0.3f;

            string txt;
            // Priority order is confirmation list, then the timed result message, then the live
            // count. For example, with 9 names the list shows 6 names followed by a "+3" line.
            if (confirmNames != null)
            {
                var lst = new List<string>();
                lst.Add("Biztosan kidobod?");
                for (int i = 0; i < confirmNames.Count && i < 6; i++) lst.Add(confirmNames[i]);
                if (confirmNames.Count > 6) lst.Add("+" + (confirmNames.Count - 6) + " további");
                lst.Add("Igen: " + Plugin.KeyLabel() + " újra");
                txt = string.Join("\n", lst.ToArray());
            }
            else if (Time.time < doneUntil && !string.IsNullOrEmpty(doneText))
            {
                txt = doneText;
            }
            else
            {
                int n = Scan().Count;
                // Only the scan branch skips redrawing when nothing changed. The other two
                // branches leave lastCount at -1, so the first scan after they end always redraws.
                if (n == lastCount) return;
                lastCount = n;
                txt = n > 0 ? "KUKA\n" + n + " tárgy\nÜrítés: " + Plugin.KeyLabel() : "KUKA";
            }
            if (label.text != txt) label.text = txt;
        }
    }
}
