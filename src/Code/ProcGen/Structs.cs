/*
 * Plain data types for procedural generation: a weighted biome with optional ambience and a
 * placement strategy, the contract a strategy uses to fill a cap, and a weighted prefab with a
 * scale range.
 */
using System;
using System.ComponentModel;
using Sirenix.Serialization;
using UnityEngine;

namespace Code.ProcGen
{
    [Serializable]
    public struct Biome
    {
        /// <summary>
        /// DefaultValue does not initialise the field, and ProcGenCoordinator handles a null Name.
        /// </summary>
        [DefaultValue("Biome")] public string Name;
        public float Weight;
        public AudioClip Ambiance;

        [NonSerialized]
        [OdinSerialize]
        public IBiomeStrategy Strategy;
    }

    public interface IBiomeStrategy
    {

        void Generate(Vector3 capDirection, float capAngle, float sphereRadius, LayerMask raycastMask, Transform procRoot);
    }

    [Serializable]
    public struct ProcPrefab
    {
        public GameObject Prefab;
        public float Weight;
        public float MinScale;
        public float MaxScale;
        public bool ScaleNonUniformly;
    }
}
