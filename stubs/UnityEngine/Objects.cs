// Stand-in for the Unity engine's objects: Object, GameObject, components, Transform, ScriptableObject
// and the active scene, with Unity's serializer as far as AddComponent and Instantiate use it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        // Clones the hierarchy: serialized fields copied, references into it pointing at the clones
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(original, map);
            foreach (var pair in map)
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            clone.transform.SetParent(parent);
            return clone;
        }

        public static void Destroy(Object obj)
        {
            SceneManagement.SceneManager.destroyed.Add(obj);
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name, unlike Unity, which appends "(Clone)".
            var clone = new GameObject(original.name, original.components.Select(c => c.GetType()).ToArray());
            clone.SetActive(original.activeSelf);
            map[original] = clone;
            for (int i = 0; i < clone.components.Count; i++)
                map[original.components[i]] = clone.components[i];
            foreach (Transform child in original.transform)
                CloneTree(child.gameObject, map).transform.SetParent(clone.transform);
            return clone;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in SerializedFields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object obj: return map.TryGetValue(obj, out var clone) ? clone : obj;
                case Events.UnityEventBase: return Activator.CreateInstance(value.GetType());
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map), i);
                    return newArray;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Copy(item, map));
                    return newList;
            }
            if (!IsSerializableClass(value.GetType())) return value;
            var copy = Activator.CreateInstance(value.GetType());
            CopyFields(value, copy, map);
            return copy;
        }

        // As Unity's serializer fills a new object: null classes, lists and events get an instance, null strings ""
        internal static T Fill<T>(T obj, int depth = 0)
        {
            foreach (var f in SerializedFields(obj.GetType()))
            {
                object value = f.GetValue(obj);
                if (f.FieldType == typeof(string) && value == null)
                    f.SetValue(obj, "");
                else if (depth < 10 && IsSerializableClass(f.FieldType))
                    f.SetValue(obj, Fill(value ?? Activator.CreateInstance(f.FieldType), depth + 1));
            }
            return obj;
        }

        static bool IsSerializableClass(Type type)
        {
            return type.IsClass && type != typeof(string) && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type)
                && (type.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(type));
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)))
                        yield return f;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool m_Active = true;

        public Transform transform { get; private set; }
        public bool activeSelf { get { return m_Active; } }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(type);
            SceneManagement.SceneManager.objects.Add(this);
        }

        /// <summary>
        /// Only the flag changes; no OnEnable or OnDisable is called, unlike Unity.
        /// </summary>
        public void SetActive(bool value) { m_Active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// Unity calls Awake and OnEnable as soon as a component is added to an active object; here
        /// neither runs, and Start waits for the next Host.Frame.
        /// </summary>
        Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return Fill(component);
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return InChildren<T>(includeInactive).FirstOrDefault(); }

        internal IEnumerable<T> InChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !m_Active) return Enumerable.Empty<T>();
            return components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.InChildren<T>(includeInactive)));
        }

        // Calls the method on each MonoBehaviour of the object, private ones too
        public void SendMessage(string methodName)
        {
            // A behaviour without the method is passed over silently, unlike Unity's default,
            // which logs an error when no receiver exists.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                behaviour.Call(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.InChildren<T>(includeInactive).ToArray(); }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        internal void Call(string methodName)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try { method.Invoke(this, null); }
                catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
                return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform m_Parent;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return m_Parent; } }

        public void SetParent(Transform parent)
        {
            m_Parent?.children.Remove(this);
            m_Parent = parent;
            parent?.children.Add(this);
        }

        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// Only a direct child's name matches; Unity's Find also follows a path such as "a/b".
        /// </summary>
        public Transform Find(string n) { return children.Find(c => c.name == n); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return Fill(new T()); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public GameObject[] GetRootGameObjects() { return SceneManager.objects.Where(g => g.transform.parent == null).ToArray(); }
    }

    public static class SceneManager
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> destroyed = new List<Object>();

        public static Scene GetActiveScene() { return new Scene(); }
    }
}
