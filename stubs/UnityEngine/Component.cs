// Stand-in for part of the game engine (UnityEngine): components and behaviours attached to game objects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public class Component : Object
    {
        internal GameObject m_go;
        internal bool m_awoken, m_live, m_started, m_pending;

        public GameObject gameObject => m_go;

        public Transform transform => m_go?.transform;

        public string tag
        {
            get => m_go?.tag;
            set => m_go.tag = value;
        }

        public bool CompareTag(string tag) => m_go.CompareTag(tag);

        public T GetComponent<T>() => m_go.GetComponent<T>();

        public Component GetComponent(Type type) => m_go.GetComponent(type);

        public Component GetComponent(string type) => m_go.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => m_go.TryGetComponent(out component);

        public T[] GetComponents<T>() => m_go.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => m_go.GetComponents(results);

        public Component[] GetComponents(Type type) => m_go.GetComponents(type);

        public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type) => m_go.GetComponentInChildren(type);

        public Component GetComponentInChildren(Type type, bool includeInactive) => m_go.GetComponentInChildren(type, includeInactive);

        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(List<T> results) => m_go.GetComponentsInChildren(results);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => m_go.GetComponentsInChildren(includeInactive, results);

        public Component[] GetComponentsInChildren(Type type) => m_go.GetComponentsInChildren(type);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => m_go.GetComponentsInChildren(type, includeInactive);

        public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();

        public Component GetComponentInParent(Type type) => m_go.GetComponentInParent(type);

        public T[] GetComponentsInParent<T>() => m_go.GetComponentsInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive) => m_go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => m_go.SendMessage(methodName);

        public void SendMessage(string methodName, object value) => m_go.SendMessage(methodName, value);

        public void SendMessage(string methodName, SendMessageOptions options) => m_go.SendMessage(methodName, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => m_go.SendMessage(methodName, value, options);

        public void BroadcastMessage(string methodName) => m_go.BroadcastMessage(methodName);

        public void BroadcastMessage(string methodName, object parameter) => m_go.BroadcastMessage(methodName, parameter);

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) =>
            m_go.BroadcastMessage(methodName, parameter, options);

        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) =>
            m_go.SendMessageUpwards(methodName, value, options);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value)
                {
                    return;
                }
                m_enabled = value;
                if (!(m_go is null))
                {
                    EngineLoop.Refresh(this);
                }
            }
        }

        public bool isActiveAndEnabled => m_enabled && !(m_go is null) && m_go.activeInHierarchy && m_live;
    }
}
