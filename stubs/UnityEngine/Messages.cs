// Stand-in for part of the game engine (UnityEngine): finding and calling script messages (Awake, Update, ...) by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Finds the engine messages a script type declares, once per type, and caches them in a locked
    /// dictionary. Each lookup walks up the base classes and stops at the engine's own base types,
    /// so only methods declared in script classes are found. Call invokes a method and starts any
    /// IEnumerator it returns as a coroutine on a MonoBehaviour; exceptions are logged, not thrown.
    /// </summary>
    internal sealed class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnRenderImage, OnGUI, OnDisable, OnDestroy, OnApplicationQuit;
        public bool editMode, frame;

        public static Messages Of(Type t)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(t, out var m))
                {
                    m = new Messages
                    {
                        Awake = Find(t, "Awake"),
                        OnEnable = Find(t, "OnEnable"),
                        Start = Find(t, "Start"),
                        FixedUpdate = Find(t, "FixedUpdate"),
                        Update = Find(t, "Update"),
                        LateUpdate = Find(t, "LateUpdate"),
                        OnRenderImage = Find(t, "OnRenderImage", typeof(RenderTexture), typeof(RenderTexture)),
                        OnGUI = Find(t, "OnGUI"),
                        OnDisable = Find(t, "OnDisable"),
                        OnDestroy = Find(t, "OnDestroy"),
                        OnApplicationQuit = Find(t, "OnApplicationQuit"),
                        editMode = t.IsDefined(typeof(ExecuteInEditMode), true) || t.IsDefined(typeof(ExecuteAlways), true)
                    };
                    m.frame = m.Start != null || m.FixedUpdate != null || m.Update != null || m.LateUpdate != null || m.OnRenderImage != null || m.OnGUI != null || t == typeof(Animation);
                    cache[t] = m;
                }
                return m;
            }
        }

        static bool IsCoreBase(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(object);

        public static MethodInfo Find(Type t, string name, params Type[] args)
        {
            for (; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                var m = t.GetMethod(name, Flags, null, args, null);
                if (m != null)
                {
                    return m;
                }
            }
            return null;
        }

        public static MethodInfo FindForValue(Type t, string name, object value)
        {
            for (; t != null && !IsCoreBase(t); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    var ps = m.GetParameters();
                    if (ps.Length == 0 || ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        public static object Call(object target, MethodInfo m, object[] args = null)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                object r = m.Invoke(target, args);
                if (r is IEnumerator e && target is MonoBehaviour mb)
                {
                    mb.StartCoroutine(e);
                }
                return r;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }
}
