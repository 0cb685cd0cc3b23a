// Stand-in for part of the game engine (UnityEngine): scenes. Scenes are not files: the host registers a builder
// for each scene name (SceneManager.RegisterScene); loading a scene runs its builder.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded = true;
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;

        public int buildIndex => data?.buildIndex ?? -1;

        /// <summary>
        /// The path is always built as Assets/Scenes/&lt;name&gt;.unity in this stub, because
        /// scenes here are registered builders. In Unity it is the scene asset's real project path.
        /// </summary>
        public string path => data == null ? "" : "Assets/Scenes/" + data.name + ".unity";

        public bool isLoaded => data != null && data.isLoaded;

        public int handle => data?.handle ?? 0;

        public int rootCount => GetRootGameObjects().Length;

        public bool IsValid() => data != null;

        public GameObject[] GetRootGameObjects()
        {
            var d = data;
            return EngineLoop.roots.Where(t => d != null && !t.m_destroyed && t.m_go.m_scene == d).Select(t => t.m_go).ToArray();
        }

        public override bool Equals(object other) => other is Scene s && s.data == data;

        public override int GetHashCode() => handle;

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;

        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
    }

    public static class SceneManager
    {
        static readonly List<KeyValuePair<string, Action>> builds = new List<KeyValuePair<string, Action>>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<KeyValuePair<AsyncOperation, Func<SceneData>>> queue = new List<KeyValuePair<AsyncOperation, Func<SceneData>>>();
        static SceneData active, building;
        internal static SceneData dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            Reset();
        }

        // Host side: registers (or replaces) the builder of a scene; build indexes follow registration order.
        public static void RegisterScene(string name, Action build)
        {
            int i = builds.FindIndex(p => p.Key == name);
            if (i >= 0)
            {
                builds[i] = new KeyValuePair<string, Action>(name, build);
            }
            else
            {
                builds.Add(new KeyValuePair<string, Action>(name, build));
            }
        }

        internal static SceneData creationScene => building ?? active;

        internal static void Reset()
        {
            loaded.Clear();
            queue.Clear();
            active = new SceneData { name = "Untitled" };
            loaded.Add(active);
            building = null;
            dontDestroyScene = new SceneData { name = "DontDestroyOnLoad" };
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        public static int sceneCount => loaded.Count;

        public static int sceneCountInBuildSettings => builds.Count;

        public static Scene GetActiveScene() => new Scene(active);

        public static bool SetActiveScene(Scene scene)
        {
            var d = loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (d == null)
            {
                return false;
            }
            var old = active;
            active = d;
            activeSceneChanged?.Invoke(new Scene(old), scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(loaded.FirstOrDefault(s => s.buildIndex == buildIndex));

        static int IndexOf(string name) => builds.FindIndex(p => p.Key == name || p.Key.Split('/').Last() == name);

        public static void LoadScene(string sceneName) => Enqueue(IndexOf(sceneName), LoadSceneMode.Single, sceneName);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Enqueue(IndexOf(sceneName), mode, sceneName);

        public static void LoadScene(int sceneBuildIndex) => Enqueue(sceneBuildIndex, LoadSceneMode.Single, null);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => Enqueue(sceneBuildIndex, mode, null);

        static AsyncOperation Enqueue(int index, LoadSceneMode mode, string asked)
        {
            if (index < 0 || index >= builds.Count)
            {
                Debug.LogError("Scene '" + (asked ?? index.ToString()) + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            queue.Add(new KeyValuePair<AsyncOperation, Func<SceneData>>(op, () => Load(index, mode)));
            return op;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => Enqueue(IndexOf(sceneName), LoadSceneMode.Single, sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Enqueue(IndexOf(sceneName), mode, sceneName);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Enqueue(sceneBuildIndex, LoadSceneMode.Single, null);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => Enqueue(sceneBuildIndex, mode, null);

        /// <summary>
        /// The unload happens at once inside this call, and the returned operation is already
        /// finished. Unity completes the unload over later frames and refuses to unload the last
        /// loaded scene. This stub allows it, and the active scene then becomes a new empty scene
        /// that is not in the loaded list.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            var d = loaded.FirstOrDefault(s => s.handle == scene.handle);
            if (d != null)
            {
                Unload(d);
                if (active == d)
                {
                    active = loaded.FirstOrDefault() ?? new SceneData { name = "Untitled" };
                }
            }
            op.Finish();
            return op;
        }

        // Called at the start of each frame: runs the scene loads asked for since the last frame.
        internal static void ProcessPending()
        {
            foreach (var p in queue.ToList())
            {
                var op = p.Key;
                if (!op.allowSceneActivation)
                {
                    op.progress = 0.9f;
                    continue;
                }
                queue.Remove(p);
                p.Value();
                op.Finish();
            }
        }

        static void Unload(SceneData d)
        {
            foreach (var t in EngineLoop.roots.ToArray())
            {
                if (t.m_go.m_scene == d)
                {
                    EngineLoop.DestroyNow(t.m_go);
                }
            }
            d.isLoaded = false;
            loaded.Remove(d);
            sceneUnloaded?.Invoke(new Scene(d));
        }

        static SceneData Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in loaded.ToList())
                {
                    Unload(d);
                }
            }
            var scene = new SceneData { name = builds[index].Key.Split('/').Last(), buildIndex = index };
            loaded.Add(scene);
            var old = active;
            if (mode == LoadSceneMode.Single)
            {
                active = scene;
            }
            building = scene;
            try
            {
                EngineLoop.Build(() => builds[index].Value?.Invoke());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                building = null;
            }
            Time.LevelLoaded();
            if (mode == LoadSceneMode.Single)
            {
                activeSceneChanged?.Invoke(new Scene(old), new Scene(scene));
            }
            sceneLoaded?.Invoke(new Scene(scene), mode);
            return scene;
        }
    }
}
