// Stand-in for part of the game engine (UnityEngine): the base Object (names, ids, null-on-destroy, Instantiate, Destroy, Find).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every object takes an increasing id and a weak entry in a shared registry, which is pruned
    /// of dead entries whenever its count reaches 8192, 12288 and so on. Destroyed objects compare
    /// equal to null and convert to false, because == and the bool conversion both check
    /// m_destroyed. All Instantiate overloads pass to Cloner.Clone. Destroy queues the object to
    /// EngineLoop at Time.time plus the delay, while DestroyImmediate acts at once.
    /// FindObjectsOfType searches active scene objects for scene types and the registry for
    /// everything else.
    /// </summary>
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int nextId;
        internal static readonly Dictionary<int, WeakReference> registry = new Dictionary<int, WeakReference>();
        internal string m_name;
        internal int m_id;
        internal bool m_destroyed;

        public Object()
        {
            Register();
        }

        internal void Register()
        {
            m_id = ++nextId;
            lock (registry)
            {
                registry[m_id] = new WeakReference(this);
                if (registry.Count > 4096 && registry.Count % 4096 == 0)
                {
                    foreach (var k in registry.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList())
                    {
                        registry.Remove(k);
                    }
                }
            }
        }

        public string name
        {
            get => this is Component c && !(c.m_go is null) ? c.m_go.m_name : m_name;
            set
            {
                if (this is Component c && !(c.m_go is null))
                {
                    c.m_go.m_name = value;
                }
                else
                {
                    m_name = value;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_id;

        public override int GetHashCode() => m_id;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            bool an = IsNull(a), bn = IsNull(b);
            return an && bn;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        static Object FindObjectFromInstanceID(int id)
        {
            lock (registry)
            {
                return registry.TryGetValue(id, out var w) && w.Target is Object o && !o.m_destroyed ? o : null;
            }
        }

        internal static List<Object> AllLive()
        {
            lock (registry)
            {
                var list = new List<Object>();
                foreach (var w in registry.Values)
                {
                    if (w.Target is Object o && !o.m_destroyed)
                    {
                        list.Add(o);
                    }
                }
                list.Sort((x, y) => x.m_id.CompareTo(y.m_id));
                return list;
            }
        }

        // Instantiate

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Cloner.Clone(original, parent, instantiateInWorldSpace, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Cloner.Clone(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Cloner.Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, true, position, rotation);

        // Destroy

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            EngineLoop.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored here, so assets are destroyed like any other object;
        /// Unity refuses to destroy an asset and logs an error unless this is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.m_go;
            if (IsNull(go))
            {
                return;
            }
            if (!(go.transform.parent is null))
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_scene = SceneManagement.SceneManager.dontDestroyScene;
        }

        // Find

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T)).Cast<T>().ToArray();

        public static Object FindObjectOfType(Type type) => FindAll(type).FirstOrDefault();

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = FindAll(type).ToList();
            var arr = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                arr[i] = found[i];
            }
            return arr;
        }

        static IEnumerable<Object> FindAll(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (var go in EngineLoop.SceneObjects())
                {
                    if (!go.activeInHierarchy)
                    {
                        continue;
                    }
                    if (type.IsInstanceOfType(go))
                    {
                        yield return go;
                        continue;
                    }
                    foreach (var c in go.m_components.ToArray())
                    {
                        if (type.IsInstanceOfType(c) && !c.m_destroyed && (!(c is Behaviour b) || b.enabled))
                        {
                            yield return c;
                        }
                    }
                }
            }
            else
            {
                foreach (var o in AllLive())
                {
                    if (type.IsInstanceOfType(o))
                    {
                        yield return o;
                    }
                }
            }
        }
    }
}
