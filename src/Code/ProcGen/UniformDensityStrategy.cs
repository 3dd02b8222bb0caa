/*
 * Fills a biome cap with a random number of props. Each prop is drawn by weight from items and
 * placed through ProcHelper.PlaceInCap on the prop layer.
 */
using System;
using Code.ProcGen;
using Framework;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Code.ProcGen
{
    [Serializable]
    public class UniformDensityStrategy : IBiomeStrategy
    {
        public int minElements = 100;
        public int maxElements = 500;
        public ProcPrefab [] items = new ProcPrefab[0];

        private RaycastHit[] _hits;
        private int _worldLayer;
        private int _propLayer;
        
        public void Generate(Vector3 capDirection, float capAngle, float sphereRadius, LayerMask raycastMask, Transform procRoot)
        {
            _hits = new RaycastHit[1];
            _worldLayer = LayerMask.NameToLayer(LayerName.World.ToString());
            _propLayer = LayerMask.NameToLayer(LayerName.Prop.ToString());

            // The integer Range excludes the maximum, so the defaults give 100 to 499 attempts. A
            // rejected placement is not retried and only lowers the final count.
            int numElements = Random.Range(minElements, maxElements);
            //Choose which prop to spawn
            var weights = items.SelectList( x => x.Weight);
            
            for (int i = 0; i < numElements; i++)
            {
                var prefabToPlace = RandomUtils.Choose(items, weights);

                ProcHelper.PlaceInCap(prefabToPlace, _hits, capDirection, capAngle, 
                    sphereRadius, raycastMask, _propLayer, procRoot);
            }
        }
    }
}
