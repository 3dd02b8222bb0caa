/*
 * Inspector-editable asset that holds every setting ProcGenCoordinator reads: raycast mask,
 * lattice size and density, cap angle, plate and biome tables, plate counts and sphere radius.
 */
using Framework;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Code.ProcGen
{
    [CreateAssetMenu(menuName = "Create Procedural Generation Data", fileName = "ProcGenData.asset")]
    public class ProceduralGenerationData : SerializedScriptableObject

    {
        [SerializeField] public LayerMask raycastMask;

        [Range(0, 1)] public float biomeDensity;

        public int biomeSlotCount;

        [Range(0, 180)] public float biomeRadius;

        [SerializeField] public ProcPrefab[] groundPlates;

        /// <summary>
        /// Odin, not Unity, serializes this array because Biome holds an interface-typed Strategy
        /// field.
        /// </summary>
        [System.NonSerialized, OdinSerialize] public Biome[] biomes;


        [SerializeField] public int minPlateElements = 100;

        [SerializeField] public int maxPlateElements = 500;

        [SerializeField] public float sphereRadius = 200;
    }
}
