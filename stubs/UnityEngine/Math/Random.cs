// Stand-in for UnityEngine.Random and LayerMask.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static float value => (float)rng.NextDouble();

        /// <summary>A float in [min, max] (both ends included).</summary>
        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);

        /// <summary>An int in [min, max) (max excluded); min when max &lt;= min.</summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }

    public struct LayerMask
    {
        // Unity's built-in layers; a host defines the project's own layers with SetLayerName.
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        private static readonly Dictionary<int, string> layers = new Dictionary<int, string>();

        static LayerMask()
        {
            for (int i = 0; i < names.Length; i++)
            {
                if (names[i] != null)
                {
                    layers[i] = names[i];
                }
            }
        }

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>Host side: names a layer (0..31), as the project's tag and layer settings do.</summary>
        public static void SetLayerName(int layer, string layerName) => layers[layer] = layerName;

        public static int NameToLayer(string layerName)
        {
            foreach (var pair in layers)
            {
                if (pair.Value == layerName)
                {
                    return pair.Key;
                }
            }
            return -1;
        }
    }
}
