// Stand-in for part of the game engine (UnityEngine): asset loading. There is no art: an asset the host did not register
// (EngineLoop.RegisterAsset) loads as a blank placeholder of the asked type, named after the asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }

        public Object[] allAssets { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

        internal static void Reset() => placeholders.Clear();

        /// <summary>
        /// Where Unity's Resources.Load returns null for a path with no asset, this stub builds a
        /// placeholder and caches it by type and path, so repeated loads give the same object until
        /// Reset.
        /// </summary>
        internal static Object Placeholder(string path, Type type)
        {
            if (type == null || type == typeof(Object))
            {
                type = typeof(GameObject);
            }
            var known = EngineLoop.FindAsset(path, type);
            if (known)
            {
                return known;
            }
            string key = type.FullName + "|" + path;
            if (placeholders.TryGetValue(key, out var o) && o)
            {
                return o;
            }
            string name = Path.GetFileNameWithoutExtension(path ?? "");
            if (type == typeof(GameObject))
            {
                o = EngineLoop.NewPrefab(name);
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                o = type.IsAbstract ? null : EngineLoop.NewPrefab(name).AddComponent(type);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                o = type.IsAbstract ? null : ScriptableObject.CreateInstance(type);
            }
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                o = MakeAsset(type);
            }
            if (!(o is null))
            {
                o.name = name;
                placeholders[key] = o;
            }
            return o;
        }

        static Object MakeAsset(Type type)
        {
            try
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
            }
            foreach (var ctor in type.GetConstructors().OrderBy(c => c.GetParameters().Length))
            {
                try
                {
                    var args = ctor.GetParameters().Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                    return (Object)ctor.Invoke(args);
                }
                catch (Exception)
                {
                }
            }
            var o = (Object)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            o.Register();
            return o;
        }

        public static Object Load(string path) => Placeholder(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance) => Placeholder(path, systemTypeInstance);

        public static T Load<T>(string path) where T : Object => Placeholder(path, typeof(T)) as T;

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = (path ?? "").TrimEnd('/');
            var found = EngineLoop.Assets
                .Where(p => p.Value && systemTypeInstance.IsInstanceOfType(p.Value) && (prefix.Length == 0 || p.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)))
                .Select(p => p.Value).ToList();
            var arr = (Object[])Array.CreateInstance(systemTypeInstance, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                arr[i] = found[i];
            }
            return arr;
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        /// <summary>
        /// Unity finishes loading on later frames; this stub finishes the request before returning
        /// it.
        /// </summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var r = new ResourceRequest { asset = Placeholder(path, type) };
            r.Finish();
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
        }

        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var found = Object.AllLive().Where(type.IsInstanceOfType).ToList();
            var arr = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                arr[i] = found[i];
            }
            return arr;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> open = new List<AssetBundle>();
        readonly List<string> names = new List<string>();
        string file;

        internal static void Reset() => open.Clear();

        /// <summary>
        /// Unity reads and validates the archive; this stub only checks that the file exists, so
        /// any existing file opens as an empty bundle.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (path == null || !File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            string full = Path.GetFullPath(path);
            if (open.Any(b => b.file == full))
            {
                Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { file = full, name = Path.GetFileName(path) };
            open.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var r = new AssetBundleCreateRequest { assetBundle = LoadFromFile(path) };
            r.Finish();
            return r;
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => open.ToArray();

        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            foreach (var b in open.ToArray())
            {
                b.Unload(unloadAllObjects);
            }
        }

        public bool isStreamedSceneAssetBundle => false;

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;

        /// <summary>
        /// Unity returns null for a name the bundle does not hold; this stub gives the placeholder
        /// from Resources and records the lowercased name for GetAllAssetNames, Contains and
        /// LoadAllAssets.
        /// </summary>
        public Object LoadAsset(string name, Type type)
        {
            var o = Resources.Placeholder(name, type);
            string n = (name ?? "").ToLowerInvariant();
            if (!(o is null) && !names.Contains(n))
            {
                names.Add(n);
            }
            return o;
        }

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));

        public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var r = new AssetBundleRequest { asset = LoadAsset(name, type) };
            r.allAssets = new[] { r.asset };
            r.Finish();
            return r;
        }

        public Object[] LoadAllAssets() => names.Select(n => LoadAsset(n)).ToArray();

        // Before any load the bundle lists the asset named after its file (the host may register it).
        public string[] GetAllAssetNames() => names.Count > 0 ? names.ToArray() : new[] { name.ToLowerInvariant() };

        public bool Contains(string name) => names.Contains((name ?? "").ToLowerInvariant());

        /// <summary>
        /// Unity destroys the bundle's loaded objects when the argument is true; this stub ignores
        /// the argument and only closes the bundle.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            open.Remove(this);
            m_destroyed = true;
        }
    }
}
