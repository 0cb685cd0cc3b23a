// Stand-in for part of the game engine (UnityEngine): layer masks and the layer name table.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;

        private static readonly string[] names = NewTable();

        private static string[] NewTable()
        {
            string[] t = new string[32];
            t[0] = "Default";
            t[1] = "TransparentFX";
            t[2] = "Ignore Raycast";
            t[4] = "Water";
            t[5] = "UI";
            return t;
        }

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // Host side: names a user layer (8..31), as the project's tag manager would.
        public static void SetLayerName(int layer, string name)
        {
            if (layer >= 0 && layer < 32) names[layer] = string.IsNullOrEmpty(name) ? null : name;
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? names[layer] ?? "" : "";

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
            {
                if (names[i] != null && names[i] == layerName) return i;
            }
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }
}
