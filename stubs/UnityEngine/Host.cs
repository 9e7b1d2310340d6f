// Stand-in for the Unity player's loop and screen: a new scene, one frame at a call (Start, Update, time
// and keyboard, pending Destroys), a key press, and a text renderer that prints a hierarchy as it shows.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>
        /// A fixed step of 0.05 s per frame, unlike Unity, whose step follows real frame time.
        /// </summary>
        const float deltaTime = 0.05f;
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static void NewScene()
        {
            SceneManager.objects.Clear();
            SceneManager.destroyed.Clear();
            Time.time = 0;
            pressed.Clear();
        }

        public static void PressKey(KeyCode key) { pressed.Add(key); }

        public static void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                Time.time += deltaTime;
                Input.down = pressed;
                pressed = new HashSet<KeyCode>();

                var behaviours = SceneManager.GetActiveScene().GetRootGameObjects()
                    .SelectMany(g => g.InChildren<MonoBehaviour>(false)).Where(b => b.enabled).ToList();
                // Only Start and Update are called; Awake and OnEnable never run here, unlike
                // Unity.
                foreach (var b in behaviours.Where(b => !b.started))
                {
                    b.started = true;
                    b.Call("Start");
                }
                foreach (var b in behaviours) b.Call("Update");

                foreach (var obj in SceneManager.destroyed)
                {
                    // Only GameObjects are taken out; a destroyed component stays, unlike Unity,
                    // which removes it.
                    if (obj is GameObject go)
                    {
                        var tree = go.InChildren<Transform>(true).ToList();
                        SceneManager.objects.RemoveAll(g => tree.Contains(g.transform));
                        go.transform.SetParent(null);
                    }
                }
                SceneManager.destroyed.Clear();
            }
        }

        public static void Print(Transform transform, int depth = 0)
        {
            if (!transform.gameObject.activeSelf) return;
            var shows = transform.gameObject.components.Select(Shows).Where(s => s != null);
            Console.WriteLine(new string(' ', 2 * depth) + string.Join(" ", shows.Prepend(transform.name)));
            foreach (Transform child in transform) Print(child, depth + 1);
        }

        static string Shows(Component c)
        {
            switch (c)
            {
                case TMP_Text text: return "\"" + text.text.Replace("\n", " ") + "\"";
                case TMP_InputField field: return "[" + field.text + "]";
                case Toggle toggle: return toggle.isOn ? "[x]" : "[ ]";
                case Slider slider: return "<" + slider.value + ">";
                case TMP_Dropdown dropdown: return "{" + string.Join("|", dropdown.options.Select((o, i) => i == dropdown.value ? "*" + o.text : o.text)) + "}";
            }
            // a component that shows a value of its own describes it
            var toString = c.GetType().GetMethod("ToString", Type.EmptyTypes);
            return toString.DeclaringType == typeof(object) ? null : c.ToString();
        }
    }
}
