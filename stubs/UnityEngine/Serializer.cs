// Stand-in for part of the game engine (UnityEngine): the engine's field serialization rules, used for
// serialized defaults of new components, for Instantiate's copies and for JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// Nested serializable classes stop at depth 7 in this stub, so deeper fields get no
        /// default instance and copy as null. Unity's serialization depth limit is 10.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> engineFieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static bool IsEngine(Type t) => t.Assembly == stubs;

        static bool IsCore(Type t) =>
            t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
            || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ValueType);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        public static bool IsSerializable(Type t, bool inCollection = false)
        {
            if (t.IsPrimitive)
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return !inCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
            }
            if (IsList(t))
            {
                return !inCollection && IsSerializable(t.GetGenericArguments()[0], true);
            }
            if (t.IsAbstract || t.IsInterface || t.IsGenericType && !IsEngine(t) || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            if (IsEngine(t) && t.IsValueType)
            {
                return true;
            }
            if (t.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            return (t.Attributes & System.Reflection.TypeAttributes.Serializable) != 0;
        }

        // The fields the engine serializes for this type: public or [SerializeField], not static/readonly/[NonSerialized].
        public static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var r))
                {
                    return r;
                }
                var levels = new List<FieldInfo[]>();
                for (var t = type; t != null && !IsCore(t); t = t.BaseType)
                {
                    levels.Add(t.GetFields(Flags).Where(f => !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType)).ToArray());
                }
                levels.Reverse();
                return fieldCache[type] = levels.SelectMany(x => x).ToArray();
            }
        }

        // Every instance field declared by engine-side (stub) classes below the core bases: copied whole by Instantiate.
        static FieldInfo[] EngineFields(Type type)
        {
            lock (engineFieldCache)
            {
                if (!engineFieldCache.TryGetValue(type, out var r))
                {
                    var list = new List<FieldInfo>();
                    for (var t = type; t != null && !IsCore(t); t = t.BaseType)
                    {
                        if (IsEngine(t))
                        {
                            list.AddRange(t.GetFields(Flags).Where(f => !f.IsLiteral));
                        }
                    }
                    engineFieldCache[type] = r = list.ToArray();
                }
                return r;
            }
        }

        public static object New(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return FormatterServices.GetUninitializedObject(t);
            }
        }

        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string))
            {
                return "";
            }
            if (t.IsArray)
            {
                return Array.CreateInstance(t.GetElementType(), 0);
            }
            if (IsList(t))
            {
                return Activator.CreateInstance(t);
            }
            if (t.IsClass && !typeof(Object).IsAssignableFrom(t) && IsSerializable(t) && depth < MaxDepth)
            {
                var o = New(t);
                if (!IsEngine(t))
                {
                    FillDefaults(o, depth + 1);
                }
                return o;
            }
            return null;
        }

        // Creates the empty arrays, lists, strings and [Serializable] class instances that the engine gives a new script.
        public static void FillDefaults(object obj, int depth)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                if (IsEngine(f.DeclaringType))
                {
                    continue;
                }
                var ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    v = DefaultFor(ft, depth);
                    if (v != null)
                    {
                        f.SetValue(obj, v);
                    }
                }
                else if (!ft.IsPrimitive && !ft.IsEnum && ft != typeof(string) && !ft.IsArray && !IsList(ft)
                    && !typeof(Object).IsAssignableFrom(ft) && !IsEngine(ft) && depth < MaxDepth)
                {
                    FillDefaults(v, depth + 1);
                    if (ft.IsValueType)
                    {
                        f.SetValue(obj, v);
                    }
                }
            }
        }

        // ---- copies for Instantiate ----

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in EngineFields(src.GetType()))
            {
                f.SetValue(dst, CopyEngine(f.GetValue(src), map, 0));
            }
            foreach (var f in Fields(src.GetType()))
            {
                if (!IsEngine(f.DeclaringType))
                {
                    f.SetValue(dst, CopyUser(f.GetValue(src), f.FieldType, map, 0));
                }
            }
        }

        static Object Remap(Object o, Dictionary<Object, Object> map) => !(o is null) && map.TryGetValue(o, out var m) ? m : o;

        static object CopyUser(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null)
            {
                return DefaultFor(declared, depth);
            }
            if (v is Object o)
            {
                return Remap(o, map);
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string)
            {
                return v;
            }
            if (v is Array a)
            {
                Type et = t.GetElementType();
                var r = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    r.SetValue(CopyUser(a.GetValue(i), et, map, depth + 1), i);
                }
                return r;
            }
            if (IsList(t))
            {
                Type et = t.GetGenericArguments()[0];
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v)
                {
                    r.Add(CopyUser(e, et, map, depth + 1));
                }
                return r;
            }
            if (IsEngine(t))
            {
                return CopyEngine(v, map, depth);
            }
            if (depth >= MaxDepth)
            {
                return t.IsValueType ? v : null;
            }
            object copy = t.IsValueType ? v : New(t);
            foreach (var f in Fields(t))
            {
                f.SetValue(copy, CopyUser(f.GetValue(v), f.FieldType, map, depth + 1));
            }
            return copy;
        }

        static object CopyEngine(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v is Delegate)
            {
                return v;
            }
            if (v is Object o)
            {
                return Remap(o, map);
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > MaxDepth)
            {
                return v;
            }
            if (v is Array a)
            {
                var r = (Array)a.Clone();
                if (!t.GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < r.Length; i++)
                    {
                        r.SetValue(CopyEngine(r.GetValue(i), map, depth + 1), i);
                    }
                }
                return r;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>) || def == typeof(HashSet<>) || def == typeof(Dictionary<,>) || def == typeof(Queue<>))
                {
                    return Activator.CreateInstance(t, v);
                }
                return v;
            }
            if (t.IsClass && IsEngine(t))
            {
                object copy = memberwise.Invoke(v, null);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    f.SetValue(copy, CopyEngine(f.GetValue(v), map, depth + 1));
                }
                return copy;
            }
            return v;
        }

        // Copy of a non-scene object (material, mesh, scriptable object, ...): a new id, its data copied.
        public static Object CloneAsset(Object original)
        {
            var copy = (Object)memberwise.Invoke(original, null);
            copy.Register();
            CopyFields(original, copy, new Dictionary<Object, Object>());
            return copy;
        }
    }
}
