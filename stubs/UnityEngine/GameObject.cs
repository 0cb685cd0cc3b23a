// Stand-in for part of the game engine (UnityEngine): game objects (components, active state, tags, find, messages).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal SceneData m_scene;
        string m_tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components)
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool inScene)
        {
            m_name = name;
            m_scene = inScene ? SceneManager.creationScene : null;
            m_transform = new Transform();
            m_transform.m_go = this;
            m_components.Add(m_transform);
            EngineLoop.roots.Add(m_transform);
        }

        public GameObject gameObject => this;

        public Transform transform => m_transform;

        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        /// <summary>
        /// Any string is accepted here, and null or empty becomes "Untagged"; Unity rejects a tag
        /// that is not defined in the tag manager.
        /// </summary>
        public string tag
        {
            get => m_tag;
            set => m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false; Unity reports
        /// an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;

        public Scene scene => new Scene(RootScene());

        internal SceneData RootScene()
        {
            var t = m_transform;
            while (!(t.m_parent is null))
            {
                t = t.m_parent;
            }
            return t.m_go.m_scene;
        }

        internal bool InScene => !m_destroyed && RootScene() != null;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent is null || m_transform.m_parent.m_go.activeInHierarchy);

        [Obsolete]
        public bool active
        {
            get => activeInHierarchy;
            set => SetActive(value);
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
            {
                return;
            }
            m_activeSelf = value;
            EngineLoop.RefreshTree(this);
        }

        // components

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => EngineLoop.AddComponent(this, componentType, true);

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
            {
                if (c is T t && !c.m_destroyed)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in m_components)
            {
                if (type.IsInstanceOfType(c) && !c.m_destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in m_components)
            {
                if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
                {
                    return c;
                }
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => m_components.Where(c => !c.m_destroyed).OfType<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) => m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();

        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            yield return this;
            foreach (var child in m_transform.m_children.ToArray())
            {
                foreach (var g in child.m_go.Tree(includeInactive))
                {
                    yield return g;
                }
            }
        }

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = m_transform; !(t is null); t = t.m_parent)
            {
                if (includeInactive || t.m_go.activeInHierarchy)
                {
                    yield return t.m_go;
                }
            }
        }

        static IEnumerable<Component> Live(IEnumerable<GameObject> gos) => gos.SelectMany(g => g.m_components.ToArray()).Where(c => !c.m_destroyed);

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => Live(Tree(includeInactive)).OfType<T>().FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            Live(Tree(includeInactive)).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => Live(Tree(includeInactive)).OfType<T>().ToArray();

        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) =>
            Live(Tree(includeInactive)).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => Live(Ancestors(false)).OfType<T>().FirstOrDefault();

        public Component GetComponentInParent(Type type) => Live(Ancestors(false)).FirstOrDefault(type.IsInstanceOfType);

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive) => Live(Ancestors(includeInactive)).OfType<T>().ToArray();

        // messages

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);

        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);

        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool any = false;
            foreach (var g in Tree(false).ToList())
            {
                any |= g.Deliver(methodName, parameter);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool any = false;
            foreach (var g in Ancestors(false).ToList())
            {
                any |= g.Deliver(methodName, value);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessageUpwards " + methodName + " has no receiver!");
            }
        }

        bool Deliver(string methodName, object value)
        {
            bool any = false;
            foreach (var c in m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo m = Messages.FindForValue(c.GetType(), methodName, value);
                if (m == null)
                {
                    continue;
                }
                any = true;
                var args = m.GetParameters().Length == 0 ? null : new[] { value };
                Messages.Call(c, m, args);
            }
            return any;
        }

        // find

        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            string[] parts = name.TrimStart('/').Split('/');
            if (parts.Length == 1 && !name.StartsWith("/"))
            {
                return EngineLoop.SceneObjects().FirstOrDefault(g => g.m_name == name && g.activeInHierarchy);
            }
            string rest = string.Join("/", parts.Skip(1));
            foreach (var g in EngineLoop.SceneObjects())
            {
                if (g.m_transform.m_parent is null && g.m_name == parts[0] && g.activeInHierarchy)
                {
                    var t = parts.Length == 1 ? g.m_transform : g.m_transform.Find(rest);
                    if (!(t is null) && t.m_go.activeInHierarchy)
                    {
                        return t.m_go;
                    }
                }
            }
            if (!name.StartsWith("/"))
            {
                foreach (var g in EngineLoop.SceneObjects())
                {
                    if (g.m_name == parts[0] && g.activeInHierarchy)
                    {
                        var t = g.m_transform.Find(rest);
                        if (!(t is null) && t.m_go.activeInHierarchy)
                        {
                            return t.m_go;
                        }
                    }
                }
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            EngineLoop.SceneObjects().FirstOrDefault(g => g.m_tag == tag && g.activeInHierarchy);

        /// <summary>
        /// An undefined tag gives an empty array here; Unity throws a UnityException for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            EngineLoop.SceneObjects().Where(g => g.m_tag == tag && g.activeInHierarchy).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = PrimitiveMesh(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                default:
                    go.AddComponent<MeshCollider>().sharedMesh = mesh;
                    break;
            }
            return go;
        }

        // Cube, plane (10 x 10) and quad get their real corners; the round shapes a box of their size.
        static Mesh PrimitiveMesh(PrimitiveType type)
        {
            var mesh = new Mesh { name = type.ToString() };
            float h = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? 1f : 0.5f;
            if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
            {
                float e = type == PrimitiveType.Plane ? 5f : 0.5f;
                mesh.vertices = type == PrimitiveType.Plane
                    ? new[] { new Vector3(-e, 0f, -e), new Vector3(e, 0f, -e), new Vector3(-e, 0f, e), new Vector3(e, 0f, e) }
                    : new[] { new Vector3(-e, -e, 0f), new Vector3(e, -e, 0f), new Vector3(-e, e, 0f), new Vector3(e, e, 0f) };
                mesh.triangles = type == PrimitiveType.Plane ? new[] { 0, 2, 1, 2, 3, 1 } : new[] { 0, 2, 1, 2, 3, 1 };
            }
            else
            {
                var v = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    v[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -h : h, (i & 4) == 0 ? -0.5f : 0.5f);
                }
                mesh.vertices = v;
                mesh.triangles = new[]
                {
                    0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4,
                    2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5
                };
            }
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
