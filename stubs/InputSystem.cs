// Stand-in for the engine's input package (UnityEngine.InputSystem): a keyboard whose keys are looked up
// by control name, plus the stand-in's own Keyboard.Press that holds a key down for the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal readonly Dictionary<string, InputControl> controls = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        public InputControl this[string path] =>
            controls.TryGetValue(path, out InputControl c) ? c : throw new KeyNotFoundException("Cannot find control '" + path + "'");
    }

    public class Keyboard : InputControl
    {
        /// <summary>
        /// Always the same keyboard here; in the Input System current is null when no keyboard is
        /// attached.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        private Keyboard()
        {
            IEnumerable<string> names = "space enter tab backquote quote semicolon comma period slash backslash leftBracket rightBracket minus equals escape backspace delete insert home end pageUp pageDown upArrow downArrow leftArrow rightArrow leftShift rightShift leftCtrl rightCtrl leftAlt rightAlt".Split(' ')
                .Concat(Enumerable.Range('a', 26).Select(c => ((char)c).ToString()))
                .Concat(Enumerable.Range(0, 10).Select(d => d.ToString()))
                .Concat(Enumerable.Range(1, 12).Select(f => "f" + f));
            foreach (string name in names) controls[name] = new ButtonControl();
        }

        public void Press(string key) => ((ButtonControl)this[key]).pressedFrame = Time.frameCount + 1;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal int pressedFrame = -1;
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
    }
}
