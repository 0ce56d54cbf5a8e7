/*
 * Stand-in for the Unity engine's objects (the engine can't be had here and is not rebuilt):
 * GameObject, Component, Transform, MonoBehaviour and coroutines, with only the members that
 * the launcher's scripts call. Player.cs drives them frame by frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal virtual bool destroyed => false;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        // Clones the whole hierarchy; references to objects inside the original point at their copies.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(original, null, map);
            foreach (var pair in map)
                if (pair.Key is Component source)
                    for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
                        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if ((type.Assembly == typeof(Object).Assembly || field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsNotSerialized)
                            {
                                object value = field.GetValue(source);
                                field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out Object copy) ? copy : value);
                            }
            clone.name = original.name + "(Clone)";
            clone.transform.SetParent(parent);
            clone.SetActive(original.activeSelf);
            return clone;
        }

        // The copy's root stays inactive until its fields are set, so nothing wakes early.
        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(original.name);
            clone.SetActive(parent != null && original.activeSelf);
            clone.transform.SetParent(parent);
            map[original] = clone;
            map[original.transform] = clone.transform;
            foreach (Component component in original.components.Skip(1))
                map[component] = clone.Attach((Component)Activator.CreateInstance(component.GetType()));
            foreach (Transform child in original.transform)
                CloneTree(child.gameObject, clone.transform, map);
            return clone;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(GameObject obj) => Player.doomed.Add(obj);

        public static T FindObjectOfType<T>() where T : Object =>
            Player.ActiveObjects().Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>
        /// Does nothing in this stub; Unity keeps the target's root GameObject when a new scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isDestroyed;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new RectTransform());
            Player.roots.Add(this);
        }

        internal override bool destroyed => isDestroyed;

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && !isDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Transform transform => (Transform)components[0];

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            Player.Refresh(this);
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = (T)Attach(new T());
            if (component is MonoBehaviour behaviour) Player.Wake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal override bool destroyed => gameObject.destroyed;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// A plain field in this stub, set and read as is; in Unity, position is the world position
        /// and moves along with the parent's transform.
        /// </summary>
        public Vector3 position;
        public Vector3 eulerAngles;

        public void SetParent(Transform newParent)
        {
            if (parent != null) parent.children.Remove(this); else Player.roots.Remove(gameObject);
            parent = newParent;
            if (parent != null) parent.children.Add(this); else Player.roots.Add(gameObject);
            Player.Refresh(gameObject);
        }

        // "A/B" walks down one child name at a time.
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
                if ((found = found?.children.FirstOrDefault(c => c.gameObject.name == part)) == null) return null;
            return found;
        }

        /// <summary>
        /// Adds axis times angle to the stored angles with no wrapping, so turning past 360 keeps
        /// counting up; Unity stores a quaternion and reads eulerAngles back within 0 to 360.
        /// </summary>
        public void Rotate(Vector3 axis, float angle) => eulerAngles = eulerAngles + axis * angle;

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool awoken, enabledNow, started;

        /// <summary>
        /// Starts even when the behaviour's object is inactive, where Unity refuses with an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            Player.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null) coroutine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in Player.coroutines)
                if (coroutine.owner == this) coroutine.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Resumes once a frame: after null, when a WaitForSeconds has passed in scaled time, when a
    // nested Coroutine has ended, when a web request has completed.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        object waitingFor;
        double resumeAt;
        int steppedInFrame = -1;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool ready => steppedInFrame != Time.frameCount && (
            waitingFor is WaitForSeconds ? Time.time >= resumeAt
            : waitingFor is Coroutine nested ? nested.done
            : !(waitingFor is AsyncOperation operation) || operation.isDone);

        internal void Step()
        {
            steppedInFrame = Time.frameCount;
            try
            {
                if (done || !routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                done = true;
                return;
            }
            waitingFor = routine.Current;
            if (waitingFor is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
        }
    }
}
