// Stand-in for part of the game engine (UnityEngine): Instantiate's copy of a game object hierarchy or an asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_go;
            if (srcRoot is null)
            {
                var copy = Serializer.CloneAsset(original);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    ScriptableObject.Wake(so);
                }
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            EngineLoop.Suspend();
            try
            {
                var root = Build(srcRoot, map, pairs);
                root.name = srcRoot.name + "(Clone)";
                foreach (var p in pairs)
                {
                    Serializer.CopyFields(p.Key, p.Value, map);
                    if (p.Key is Behaviour b)
                    {
                        ((Behaviour)p.Value).m_enabled = b.m_enabled;
                    }
                }
                Transform src = srcRoot.transform, t = root.transform;
                t.localPosition = pos ?? src.position;
                t.localRotation = rot ?? src.rotation;
                t.localScale = src.localScale;
                if (!(parent is null))
                {
                    t.SetParent(parent, worldStays || pos.HasValue);
                    if (!worldStays && !pos.HasValue)
                    {
                        t.localPosition = src.localPosition;
                        t.localRotation = src.localRotation;
                        t.localScale = src.localScale;
                    }
                }
                return map[original];
            }
            finally
            {
                EngineLoop.Resume();
            }
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            go.m_activeSelf = src.m_activeSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            if (src.transform is RectTransform)
            {
                EngineLoop.AddComponent(go, typeof(RectTransform));
            }
            foreach (var c in src.m_components.ToArray())
            {
                if (c.m_destroyed)
                {
                    continue;
                }
                Component n = c is Transform ? go.transform : EngineLoop.AddComponent(go, c.GetType(), false);
                if (n is null)
                {
                    continue;
                }
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
                if (c is Transform ct)
                {
                    n.transform.localPosition = ct.localPosition;
                    n.transform.localRotation = ct.localRotation;
                    n.transform.localScale = ct.localScale;
                }
            }
            foreach (var ch in src.transform.m_children.ToArray())
            {
                var child = Build(ch.m_go, map, pairs);
                Vector3 lp = child.transform.localPosition, ls = child.transform.localScale;
                Quaternion lr = child.transform.localRotation;
                child.transform.SetParent(go.transform, false);
                child.transform.localPosition = lp;
                child.transform.localRotation = lr;
                child.transform.localScale = ls;
            }
            return go;
        }
    }
}
