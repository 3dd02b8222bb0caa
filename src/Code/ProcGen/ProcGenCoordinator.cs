/*
 * Builds a procedural world on a sphere centred at the origin when a match is joined, using the
 * match name as the random seed. Generation seeds UnityEngine.Random, then scatters ground plates
 * over the world surface under a "Plates" object. It then lays biome caps out on a Fibonacci
 * lattice under a "Biomes" object. Each biome gets an optional looping ambient audio source and
 * hands its cap to its strategy to spawn props. All settings come from the
 * ProceduralGenerationData asset.
 */
using System;
using System.Linq;
using Framework;
using UnityEngine;
using UnityEngine.Audio;
using Random = UnityEngine.Random;

namespace Code.ProcGen
{
    public class ProcGenCoordinator : MonoBehaviour
    {
        [SerializeField] private ProceduralGenerationData data;

        [SerializeField] private AudioMixerGroup _biomeAudioGroup;

        /// <summary>
        /// A one-element buffer reused by every plate raycast; only index 0 is written and read.
        /// </summary>
        private RaycastHit[] _hits = new RaycastHit[1];
        private int _worldLayer;
        private int _basePlateLayer;

        void Start()
        {
            _worldLayer = LayerMask.NameToLayer(LayerName.World.ToString());
            _basePlateLayer = LayerMask.NameToLayer(LayerName.BasePlates.ToString());
            // int.Parse throws FormatException if the match name is not an integer. Joins with the
            // same match name produce the same seed.
            Network.OnJoinedMatch += match => Generate(int.Parse(match.Name));

        }


        private void Regenerate()
        {
            Clear();
            // The seed follows the frame count, so each regeneration produces a different layout.
            Generate(123 + Time.frameCount);
        }

        private void Clear()
        {
            // Destroy takes effect at the end of the frame, so destroying children while iterating
            // the transform does not disturb the loop.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }

        public void Generate(int seed)
        {
            // Seeding first makes the UnityEngine.Random draws below repeat for a given seed and
            // data asset. Plates draw from the stream before biomes, so reordering these calls
            // changes every generated layout.
            Random.InitState(seed);
            PlaceGroundPlates();
            PlaceBiomes();
        }

        private void PlaceGroundPlates()
        {
            // The integer Range excludes the maximum, so the defaults of 100 and 500 give 100 to
            // 499 plates.
            int numGroundPlates = Random.Range(data.minPlateElements, data.maxPlateElements);
            GameObject gameObject = new GameObject();
            gameObject.name = "Plates";
            gameObject.transform.parent = transform;

            for (int i = 0; i < numGroundPlates; i++)
            {
                var prefabToPlace = RandomUtils.Choose(data.groundPlates, data.groundPlates.SelectList(x => x.Weight));
                // insideUnitSphere is not unit length, but Unity's Ray normalises its direction,
                // so only the direction matters.
                Vector3 rndDirection = Random.insideUnitSphere;

                // Casting outward from the centre over twice the radius reaches the far surface of
                // the sphere; the nearest hit is taken as the surface point.
                if (!Physics.Raycast(new Ray(Vector3.zero, rndDirection),
                        out _hits[0], data.sphereRadius * 2, data.raycastMask, QueryTriggerInteraction.Ignore))
                {
                    // A miss returns at once, so no further plates are placed on this run.
                    Debug.LogError("Didn't hit anything");
                    return;
                }

                RaycastHit hit = _hits[0];
                // A plate is placed only where the nearest hit is on the World layer. Other hits
                // skip this plate without a retry, so the final count can be lower.
                if (hit.transform.gameObject.layer == _worldLayer)
                {
                    // Euler(90,0,0) turns local up onto the look axis, so the plate's up axis
                    // points along -rndDirection, toward the centre.
                    Quaternion spawnRotation = Quaternion.LookRotation(-rndDirection)*Quaternion.Euler(90,0,0);
                    Vector3 scale = new Vector3();
                    var spawnPosition = hit.point;
                    GameObject groundPlateGO = Instantiate(prefabToPlace.Prefab, spawnPosition, spawnRotation, gameObject.transform);
                    groundPlateGO.gameObject.SetLayerRecursively(_basePlateLayer);

                    if (prefabToPlace.ScaleNonUniformly)
                    {
                        scale = RandomUtils.GetRandomVector3();
                        // Each random component is mapped linearly into the scale range. For
                        // example, with MinScale 0.5, MaxScale 2 and a component of 0.4, the axis
                        // scale is 0.4*1.5+0.5 = 1.1.
                        scale.x = scale.x * (prefabToPlace.MaxScale - prefabToPlace.MinScale) + prefabToPlace.MinScale;
                        scale.y = scale.y * (prefabToPlace.MaxScale - prefabToPlace.MinScale) + prefabToPlace.MinScale;
                        scale.z = scale.z * (prefabToPlace.MaxScale - prefabToPlace.MinScale) + prefabToPlace.MinScale;
                    }
                    else
                    {
                        // The float Range includes both ends, and the same factor is used on all
                        // three axes.
                        scale = Random.Range(prefabToPlace.MinScale, prefabToPlace.MaxScale) * Vector3.one;
                    }

                    // This throws if the prefab has no MeshCollider in its hierarchy, and only the
                    // first one found is made convex.
                    groundPlateGO.GetComponentInChildren<MeshCollider>().convex = true;
                    groundPlateGO.transform.localScale = scale;

                    foreach (var renderer in groundPlateGO.GetComponentsInChildren<Renderer>())
                    {
                        renderer.gameObject.isStatic = true;
                    }
                }
            }
        }

        private void PlaceBiomes()
        {
            var slotCount = data.biomeSlotCount;
            // Slot centres sit at half-steps. With 10 slots the values are 0.5, 1.5 … 9.5, so no
            // point falls exactly on a pole.
            var slots = Enumerable.Range(0, slotCount).Select(x => x + 0.5f);
            var biomeWeights = data.biomes.SelectList(x => x.Weight);

            var biomes = new GameObject();
            biomes.name = "Biomes";
            biomes.transform.parent = transform;

            foreach (var slot in slots)
            {
                // A cap's position depends only on its slot index and slotCount. Skipping a slot
                // therefore never shifts the others.
                if (RandomUtils.Chance(data.biomeDensity))
                {
                    // cos(phi) runs evenly from 1-1/n to -(1-1/n), which gives equal-area bands.
                    // With n=10 and slot 0.5, phi = acos(0.9), about 25.8°.
                    var phi = Mathf.Acos(1f - 2f * slot / slotCount);
                    // π(1+√5) equals 2π times the golden ratio, so successive slots turn by the
                    // golden angle, about 137.5°, and spread evenly in longitude.
                    var theta = Mathf.PI * (1f + Mathf.Sqrt(5f)) * slot;

                    var sinPhi = Mathf.Sin(phi);
                    var cosPhi = Mathf.Cos(phi);
                    var sinTheta = Mathf.Sin(theta);
                    var cosTheta = Mathf.Cos(theta);
                    var capDirection = new Vector3(cosTheta * sinPhi, sinTheta * sinPhi, cosPhi);
                    var soundSource = new GameObject();
                    soundSource.transform.parent = biomes.transform;

                    var biome = RandomUtils.Choose(data.biomes, biomeWeights);

                    var pos = capDirection * data.sphereRadius;
                    soundSource.transform.position = pos;
                    // The chord from turning pos by biomeRadius degrees about an axis across it gives
                    // an audio range on the scale of the biome.
                    var diff = Quaternion.LookRotation(pos) * Quaternion.Euler(0, data.biomeRadius, 0) * Vector3.forward * data.sphereRadius - pos;

                    // The slot is truncated for the name, so slot 2.5 of a biome named Forest
                    // becomes "Forest 2". A null name gives "Biome 2".
                    soundSource.name = (biome.Name == null ? "Biome " : (biome.Name + " ")) + (int) slot;
                    // A Unity object converts to false when it is null or destroyed, so biomes
                    // without a clip get no AudioSource.
                    if (biome.Ambiance)
                    {
                        var audioSource = soundSource.AddComponent<AudioSource>();
                        audioSource.loop = true;
                        audioSource.outputAudioMixerGroup = _biomeAudioGroup;
                        audioSource.clip = biome.Ambiance;
                        audioSource.spatialize = true;
                        // diff.magnitude is the chord length 2·R·sin(biomeRadius/2). With R=200
                        // and biomeRadius=30 that is about 103.5, so minDistance is about 5.2 and
                        // maxDistance about 103.5.
                        audioSource.minDistance = diff.magnitude * 0.05f;
                        audioSource.maxDistance = diff.magnitude * 1f;
                        audioSource.rolloffMode = AudioRolloffMode.Linear;
                        audioSource.dopplerLevel = 0.01f;
                        audioSource.spread = 360f;
                        audioSource.spatialBlend = 1f;

                        audioSource.Play();
                    }

                    // The sound-source object also serves as the parent for the biome's spawned
                    // props. biomeRadius is passed as the cap angle in degrees.
                    biome.Strategy.Generate(capDirection, data.biomeRadius, data.sphereRadius, data.raycastMask,
                        soundSource.transform);
                }
            }
        }
    }
}
