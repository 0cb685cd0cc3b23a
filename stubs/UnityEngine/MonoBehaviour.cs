// Stand-in for part of the game engine (UnityEngine): script components (coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Coroutines and delayed calls live in shared EngineLoop lists. Starting a coroutine adds it
    /// and advances it once right away, and stopping one only marks it done. RunInvokes fires each
    /// InvokeEntry whose time has reached Time.time, and drops entries whose owner is destroyed. A
    /// repeating entry has its time pushed out by its rate before the call, while a one-shot entry
    /// (rate -1 from Invoke) is removed first. ScriptableObject.CreateInstance builds the object,
    /// fills its serialized defaults, then sends Awake and OnEnable.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time, rate;
        }

        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        // coroutines

        public Coroutine StartCoroutine(IEnumerator routine) => Start(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.FindForValue(GetType(), methodName, value);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var r = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
            return r == null ? null : Start(r, methodName);
        }

        Coroutine Start(IEnumerator routine, string method)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (m_go is null || !m_go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, method);
            EngineLoop.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.m_done = true;
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in EngineLoop.coroutines)
            {
                if (co.m_owner == this && co.m_routine == routine)
                {
                    co.m_done = true;
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in EngineLoop.coroutines)
            {
                if (co.m_owner == this && co.m_method == methodName)
                {
                    co.m_done = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (var co in EngineLoop.coroutines)
            {
                if (ReferenceEquals(co.m_owner, this))
                {
                    co.m_done = true;
                }
            }
        }

        // Invoke

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.invokes.Add(new InvokeEntry { owner = this, method = methodName, time = Time.time + time, rate = repeatRate });
        }

        public void CancelInvoke() => EngineLoop.invokes.RemoveAll(e => ReferenceEquals(e.owner, this));

        public void CancelInvoke(string methodName) =>
            EngineLoop.invokes.RemoveAll(e => ReferenceEquals(e.owner, this) && e.method == methodName);

        public bool IsInvoking() => EngineLoop.invokes.Any(e => ReferenceEquals(e.owner, this));

        public bool IsInvoking(string methodName) => EngineLoop.invokes.Any(e => ReferenceEquals(e.owner, this) && e.method == methodName);

        internal static void RunInvokes()
        {
            float now = Time.time + 1e-5f;
            foreach (var e in EngineLoop.invokes.ToArray())
            {
                if (e.time > now || !EngineLoop.invokes.Contains(e))
                {
                    continue;
                }
                if (!e.owner)
                {
                    EngineLoop.invokes.Remove(e);
                    continue;
                }
                if (e.rate > 0f)
                {
                    e.time += e.rate;
                }
                else
                {
                    EngineLoop.invokes.Remove(e);
                }
                MethodInfo m = Messages.Find(e.owner.GetType(), e.method);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                    continue;
                }
                Messages.Call(e.owner, m);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className)
        {
            Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).FirstOrDefault(x => x != null);
            return t == null ? null : CreateInstance(t);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Serializer.FillDefaults(so, 0);
            Wake(so);
            return so;
        }

        internal static void Wake(ScriptableObject so)
        {
            Messages.Call(so, Messages.Find(so.GetType(), "Awake"));
            Messages.Call(so, Messages.Find(so.GetType(), "OnEnable"));
        }
    }
}
