// Stand-in for part of the game engine (UnityEngine): the player loop that calls the scripts' messages.
// EngineLoop is the only member here that the engine itself does not have: the host (start program, tests) drives frames with it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly List<Component> scripted = new List<Component>();
        static readonly HashSet<Component> scriptedSet = new HashSet<Component>();
        static readonly List<Component> pending = new List<Component>();
        static readonly List<Component> blocked = new List<Component>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<Object> dying = new HashSet<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<MonoBehaviour.InvokeEntry> invokes = new List<MonoBehaviour.InvokeEntry>();
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static int suspend;
        static GameObject mouseDown;
        internal static bool playing = true;

        // Length of one frame in seconds, before Time.timeScale (default 1/60).
        public static float FrameStep { get; set; } = 1f / 60f;

        // True once Application.Quit or EngineLoop.Quit ran; Run stops early.
        public static bool QuitRequested { get; private set; }

        // Edit mode: Application.isPlaying is false and only [ExecuteInEditMode]/[ExecuteAlways] scripts get messages.
        public static bool EditMode
        {
            get => !playing;
            set
            {
                playing = !value;
                if (playing)
                {
                    Unblock();
                }
            }
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        // Runs frames until the condition holds (checked before each frame) or maxFrames ran; true if it holds.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }

        public static void Step()
        {
            EditMode = false;
            RunDestroys(false);
            SceneManager.ProcessPending();
            Time.BeginFrame(FrameStep);
            RunStarts();
            while (Time.BeginFixed())
            {
                foreach (var c in Snapshot())
                {
                    if (c.m_live && c.m_started)
                    {
                        Messages.Call(c, Messages.Of(c.GetType()).FixedUpdate);
                    }
                }
                Time.EndFixed();
                Coroutine.Resume(Coroutine.Phase.Fixed);
            }
            RunStarts();
            SendMouseEvents();
            Phase(m => m.Update, false);
            MonoBehaviour.RunInvokes();
            Coroutine.Resume(Coroutine.Phase.Update);
            foreach (var c in Snapshot())
            {
                if (c is Animation a && c.m_live && !c.m_destroyed)
                {
                    a.Sample();
                }
            }
            Phase(m => m.LateUpdate, false);
            RenderImages();
            // OnGUI is called once per frame here, with no Event.current made for it. Unity calls
            // OnGUI at least twice a frame, once for a Layout event and once for a Repaint event,
            // plus once more for each input event.
            Phase(m => m.OnGUI, false);
            Rendering.AsyncGPUReadback.Complete();
            Coroutine.Resume(Coroutine.Phase.EndOfFrame);
            RunDestroys(false);
            Compact();
            Input.EndFrame();
        }

        // One edit-mode frame: only [ExecuteInEditMode]/[ExecuteAlways] scripts, Application.isPlaying false. Time does not move.
        public static void EditStep()
        {
            bool was = playing;
            playing = false;
            try
            {
                foreach (var c in Snapshot())
                {
                    if (c.m_live && !c.m_started && Messages.Of(c.GetType()).editMode)
                    {
                        c.m_started = true;
                        Messages.Call(c, Messages.Of(c.GetType()).Start);
                    }
                }
                Phase(m => m.Update, true);
                Phase(m => m.LateUpdate, true);
                Phase(m => m.OnGUI, true);
                RunDestroys(true);
                Compact();
            }
            finally
            {
                playing = was;
                if (playing)
                {
                    Unblock();
                }
            }
        }

        // Sends OnApplicationQuit to the scripts and marks the run as over (Application.Quit comes here).
        public static void Quit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            foreach (var go in AllObjects().ToList())
            {
                foreach (var c in go.m_components.ToArray())
                {
                    if (c.m_awoken && !c.m_destroyed)
                    {
                        Messages.Call(c, Messages.Of(c.GetType()).OnApplicationQuit);
                    }
                }
            }
        }

        // Destroys every object (OnDisable/OnDestroy run) and clears the engine's static state: a clean, empty scene.
        public static void Reset()
        {
            suspend = 0;
            mouseDown = null;
            pending.Clear();
            foreach (var t in roots.ToArray())
            {
                DestroyNow(t.m_go);
            }
            // What the scene's OnDestroy calls asked to destroy goes with it, as at a scene unload.
            RunDestroys(true);
            foreach (var o in Object.AllLive())
            {
                if (o is ScriptableObject)
                {
                    DestroyNow(o);
                }
            }
            lock (Object.registry)
            {
                Object.registry.Clear();
            }
            roots.Clear();
            scripted.Clear();
            scriptedSet.Clear();
            blocked.Clear();
            destroyQueue.Clear();
            dying.Clear();
            coroutines.Clear();
            invokes.Clear();
            Rendering.AsyncGPUReadback.pending.Clear();
            assets.Clear();
            playing = true;
            QuitRequested = false;
            FrameStep = 1f / 60f;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Screen.Reset();
            Cursor.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
            AssetBundle.Reset();
        }

        // Runs build with Awake/OnEnable held back, then sends them to everything it created (as a scene load does).
        public static void Build(Action build)
        {
            Suspend();
            try
            {
                build();
            }
            finally
            {
                Resume();
            }
        }

        // A game object outside every scene (a prefab): not found, not updated; Instantiate gives live copies.
        public static GameObject NewPrefab(string name, Transform parent = null)
        {
            var go = new GameObject(name, false);
            if (!(parent is null))
            {
                go.transform.SetParent(parent, false);
            }
            return go;
        }

        // Makes Resources.Load(path) and AssetBundle.LoadAsset(name) return this asset.
        public static void RegisterAsset(string path, Object asset) => assets[path] = asset;

        internal static Object FindAsset(string path, Type type)
        {
            if (path != null && assets.TryGetValue(path, out var a) && a && (type == null || type.IsInstanceOfType(a)))
            {
                return a;
            }
            string last = path?.Split('/').Last();
            foreach (var p in assets)
            {
                if (p.Value && string.Equals(p.Key.Split('/').Last(), last, StringComparison.OrdinalIgnoreCase)
                    && (type == null || type.IsInstanceOfType(p.Value)))
                {
                    return p.Value;
                }
            }
            return null;
        }

        internal static IEnumerable<KeyValuePair<string, Object>> Assets => assets;

        // ---- internals ----

        static List<Component> Snapshot() => scripted.ToList();

        static void Phase(Func<Messages, System.Reflection.MethodInfo> pick, bool editOnly)
        {
            foreach (var c in Snapshot())
            {
                if (!c.m_live || !c.m_started || c.m_destroyed)
                {
                    continue;
                }
                var m = Messages.Of(c.GetType());
                if (editOnly && !m.editMode)
                {
                    continue;
                }
                var mi = pick(m);
                if (mi != null)
                {
                    Messages.Call(c, mi);
                }
            }
        }

        // The left button's press picks the collider under the mouse (seen from the main camera); while it stays down, its object gets OnMouseDrag each frame.
        static void SendMouseEvents()
        {
            // Only OnMouseDrag is ever sent from here, and only to the object hit when the left
            // button went down. Unity also sends OnMouseDown, OnMouseUp, OnMouseUpAsButton,
            // OnMouseEnter, OnMouseOver and OnMouseExit, and scripts get none of those in this
            // stub.
            var cam = Camera.main;
            if (Input.GetMouseButtonDown(0))
            {
                mouseDown = cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, cam.farClipPlane, cam.cullingMask) ? hit.collider.gameObject : null;
            }
            else if (!Input.GetMouseButton(0))
            {
                mouseDown = null;
            }
            else if (mouseDown)
            {
                mouseDown.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
            }
        }

        // Each enabled camera renders: the enabled scripts on it get OnRenderImage with the frame and a target of the camera's size.
        static void RenderImages()
        {
            foreach (var c in Snapshot())
            {
                var mi = Messages.Of(c.GetType()).OnRenderImage;
                if (mi != null && c.m_live && c.m_started && !c.m_destroyed && c.GetComponent<Camera>() is Camera cam && cam.enabled)
                {
                    Messages.Call(c, mi, new object[] { new RenderTexture(cam.pixelWidth, cam.pixelHeight, 24), new RenderTexture(cam.pixelWidth, cam.pixelHeight, 0) });
                }
            }
        }

        static void RunStarts()
        {
            foreach (var c in Snapshot())
            {
                if (c.m_live && !c.m_started && !c.m_destroyed)
                {
                    c.m_started = true;
                    Messages.Call(c, Messages.Of(c.GetType()).Start);
                }
            }
        }

        static void Compact()
        {
            scripted.RemoveAll(c => c.m_destroyed && scriptedSet.Remove(c));
            coroutines.RemoveAll(c => c.m_done);
        }

        internal static void Suspend() => suspend++;

        internal static void Resume()
        {
            if (--suspend > 0)
            {
                return;
            }
            suspend = 0;
            var list = pending.ToList();
            pending.Clear();
            foreach (var c in list)
            {
                c.m_pending = false;
                Refresh(c);
            }
        }

        static void Unblock()
        {
            var list = blocked.ToList();
            blocked.Clear();
            foreach (var c in list)
            {
                Refresh(c);
            }
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (var t in roots.ToArray())
            {
                foreach (var g in Tree(t))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var t in roots.ToArray())
            {
                if (t.m_go.m_scene == null || t.m_destroyed)
                {
                    continue;
                }
                foreach (var g in Tree(t))
                {
                    yield return g;
                }
            }
        }

        static IEnumerable<GameObject> Tree(Transform t)
        {
            if (t.m_destroyed)
            {
                yield break;
            }
            yield return t.m_go;
            foreach (var c in t.m_children.ToArray())
            {
                foreach (var g in Tree(c))
                {
                    yield return g;
                }
            }
        }

        internal static Component AddComponent(GameObject go, Type type, bool requirements = true)
        {
            if (go.m_destroyed || type == null)
            {
                return null;
            }
            if (type == typeof(Transform))
            {
                return go.m_transform;
            }
            if (type == typeof(RectTransform))
            {
                return go.m_transform as RectTransform ?? ToRect(go);
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("AddComponent asking for invalid type " + type.Name);
                return null;
            }
            if (requirements)
            {
                foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (var need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    {
                        if (need != null && go.GetComponent(need) == null && !need.IsAbstract)
                        {
                            AddComponent(go, need);
                        }
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = go;
            go.m_components.Add(c);
            if (type.Assembly != typeof(Object).Assembly)
            {
                Serializer.FillDefaults(c, 0);
            }
            Refresh(c);
            return c;
        }

        static RectTransform ToRect(GameObject go)
        {
            var old = go.m_transform;
            var rt = new RectTransform { m_go = go };
            rt.localPosition = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.m_parent = old.m_parent;
            var siblings = old.m_parent is null ? roots : old.m_parent.m_children;
            siblings[siblings.IndexOf(old)] = rt;
            foreach (var ch in old.m_children)
            {
                ch.m_parent = rt;
                rt.m_children.Add(ch);
            }
            go.m_transform = rt;
            go.m_components[0] = rt;
            old.m_destroyed = true;
            return rt;
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object's active state and its enabled flag.
        internal static void Refresh(Component c)
        {
            if (c.m_destroyed || c.m_go is null)
            {
                return;
            }
            var go = c.m_go;
            var m = Messages.Of(c.GetType());
            bool active = go.InScene && go.activeInHierarchy;
            if (active && !playing && c is MonoBehaviour && !m.editMode)
            {
                if (!blocked.Contains(c))
                {
                    blocked.Add(c);
                }
                return;
            }
            if (!active)
            {
                if (!go.activeInHierarchy && c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                }
                if (c.m_live)
                {
                    c.m_live = false;
                    Messages.Call(c, m.OnDisable);
                }
                return;
            }
            if (suspend > 0)
            {
                if (!c.m_pending)
                {
                    c.m_pending = true;
                    pending.Add(c);
                }
                return;
            }
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                if (m.frame && scriptedSet.Add(c))
                {
                    scripted.Add(c);
                }
                Messages.Call(c, m.Awake);
                if (c.m_destroyed || dying.Contains(c))
                {
                    return;
                }
            }
            bool want = go.activeInHierarchy && (!(c is Behaviour b) || b.enabled) && !dying.Contains(c);
            if (want && !c.m_live)
            {
                c.m_live = true;
                Messages.Call(c, m.OnEnable);
            }
            else if (!want && c.m_live)
            {
                c.m_live = false;
                Messages.Call(c, m.OnDisable);
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                Refresh(c);
            }
            foreach (var ch in go.m_transform.m_children.ToArray())
            {
                RefreshTree(ch.m_go);
            }
        }

        internal static void QueueDestroy(Object o, float time) => destroyQueue.Add(new KeyValuePair<Object, float>(o, time));

        static void RunDestroys(bool all)
        {
            float now = Time.time + 1e-5f;
            var due = destroyQueue.Where(p => all || p.Value <= now).ToList();
            destroyQueue.RemoveAll(p => all || p.Value <= now);
            foreach (var p in due)
            {
                DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.m_destroyed || !dying.Add(o))
            {
                return;
            }
            try
            {
                if (o is GameObject go)
                {
                    var gos = Tree(go.m_transform).ToList();
                    var comps = gos.SelectMany(g => g.m_components).ToList();
                    foreach (var g in gos)
                    {
                        dying.Add(g);
                    }
                    foreach (var c in comps)
                    {
                        dying.Add(c);
                    }
                    foreach (var c in comps)
                    {
                        Disable(c);
                    }
                    foreach (var c in comps)
                    {
                        if (c.m_awoken)
                        {
                            Messages.Call(c, Messages.Of(c.GetType()).OnDestroy);
                        }
                    }
                    var t = go.m_transform;
                    if (t.m_parent is null)
                    {
                        roots.Remove(t);
                    }
                    else
                    {
                        t.m_parent.m_children.Remove(t);
                    }
                    foreach (var c in comps)
                    {
                        c.m_destroyed = true;
                        dying.Remove(c);
                    }
                    foreach (var g in gos)
                    {
                        g.m_destroyed = true;
                        dying.Remove(g);
                    }
                }
                else if (o is Component c)
                {
                    Disable(c);
                    if (c.m_awoken)
                    {
                        Messages.Call(c, Messages.Of(c.GetType()).OnDestroy);
                    }
                    c.m_go?.m_components.Remove(c);
                    c.m_destroyed = true;
                }
                else if (o is ScriptableObject so)
                {
                    Messages.Call(so, Messages.Find(so.GetType(), "OnDisable"));
                    Messages.Call(so, Messages.Find(so.GetType(), "OnDestroy"));
                    so.m_destroyed = true;
                }
                else
                {
                    o.m_destroyed = true;
                }
            }
            finally
            {
                dying.Remove(o);
            }
        }

        static void Disable(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                mb.CancelInvoke();
            }
            if (c.m_live)
            {
                c.m_live = false;
                Messages.Call(c, Messages.Of(c.GetType()).OnDisable);
            }
        }
    }
}
