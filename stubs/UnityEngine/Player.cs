/*
 * Host side of the engine stand-in, for the launcher's start and the tests only: the player loop
 * (one frame, or frames in real time until Application.Quit), the user's clicks and pointer, and
 * what is on screen. The engine itself can't be had here and is not rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();

        public static bool quitting { get; internal set; }

        internal static IEnumerable<GameObject> ActiveObjects() => roots.ToArray().SelectMany(ActiveTree);

        static IEnumerable<GameObject> ActiveTree(GameObject go) => go.activeInHierarchy
            ? new[] { go }.Concat(go.transform.children.ToArray().SelectMany(child => ActiveTree(child.gameObject)))
            : Enumerable.Empty<GameObject>();

        // Wakes or puts to sleep every behaviour under go, as its place in the hierarchy says.
        internal static void Refresh(GameObject go)
        {
            foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
                if (go.activeInHierarchy) Wake(behaviour); else Sleep(behaviour);
            foreach (Transform child in go.transform) Refresh(child.gameObject);
        }

        internal static void Wake(MonoBehaviour behaviour)
        {
            if (behaviour.enabledNow || !behaviour.gameObject.activeInHierarchy) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
                if (!behaviour.gameObject.activeInHierarchy) return;
            }
            behaviour.enabledNow = true;
            Call(behaviour, "OnEnable");
        }

        static void Sleep(MonoBehaviour behaviour)
        {
            if (!behaviour.enabledNow) return;
            behaviour.enabledNow = false;
            behaviour.StopAllCoroutines();
            Call(behaviour, "OnDisable");
        }

        static void Call(MonoBehaviour behaviour, string method) => Guard(() =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(behaviour, null));

        static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e is TargetInvocationException ? e.InnerException : e); }
        }

        static List<MonoBehaviour> Behaviours() =>
            ActiveObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(b => b.enabledNow).ToList();

        // One frame of the given seconds: Start, Update, coroutines, then the frame's Destroys.
        public static void Step(float seconds)
        {
            Time.frameCount++;
            // The whole step is used with no cap, unlike Unity, which clamps deltaTime to
            // Time.maximumDeltaTime after a long frame.
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours)
                if (!behaviour.started && behaviour.enabledNow) { behaviour.started = true; Call(behaviour, "Start"); }
            foreach (MonoBehaviour behaviour in behaviours)
                if (behaviour.enabledNow) Call(behaviour, "Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
                if (!coroutine.done && coroutine.ready) coroutine.Step();
            coroutines.RemoveAll(coroutine => coroutine.done);
            // Destroyed objects get OnDisable through SetActive but no OnDestroy call, unlike
            // Unity, which sends OnDestroy to their awoken behaviours.
            foreach (GameObject go in doomed.ToArray())
            {
                go.SetActive(false);
                go.isDestroyed = true;
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform); else roots.Remove(go);
            }
            doomed.Clear();
        }

        // Frames in real time until Application.Quit, then OnApplicationQuit.
        public static void Run()
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!quitting)
            {
                Thread.Sleep(15);
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
            }
            foreach (MonoBehaviour behaviour in Behaviours()) Call(behaviour, "OnApplicationQuit");
        }

        // Does nothing while the button is not interactable or not active.
        public static void Click(Button button)
        {
            if (button.interactable && button.gameObject.activeInHierarchy) Guard(button.onClick.Invoke);
        }

        public static void PointerEnter(GameObject go)
        {
            foreach (IPointerEnterHandler handler in go.components.OfType<IPointerEnterHandler>().ToArray())
                Guard(() => handler.OnPointerEnter(new PointerEventData()));
        }

        public static void PointerExit(GameObject go)
        {
            foreach (IPointerExitHandler handler in go.components.OfType<IPointerExitHandler>().ToArray())
                Guard(() => handler.OnPointerExit(new PointerEventData()));
        }

        // The active objects' texts, buttons, fades, pictures, turns and places, one line each.
        public static string Screen()
        {
            var screen = new StringBuilder();
            foreach (GameObject go in ActiveObjects())
                foreach (Component component in go.components)
                {
                    string shown =
                        component is TMP_Text label && !string.IsNullOrEmpty(label.text) ? label.text
                        : component is Button button ? (button.interactable ? "[button]" : "[button, not interactable]")
                        : component is CanvasGroup group ? $"alpha {group.alpha:0.##}"
                        : component is Image image && image.sprite != null ? $"picture {image.sprite.texture.width}x{image.sprite.texture.height}"
                        : component is Transform turned && turned.eulerAngles.z != 0 ? $"turned {turned.eulerAngles.z:0} degrees"
                        : component is Transform placed && (placed.position.x != 0 || placed.position.y != 0) ? $"at {placed.position}"
                        : null;
                    if (shown != null) screen.AppendLine(go.name + ": " + shown);
                }
            return screen.ToString();
        }
    }
}
