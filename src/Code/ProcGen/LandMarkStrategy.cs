/*
 * Fills one spherical cap on the world sphere with a single landmark and then a random number of
 * scatter props. Each of these is chosen by weight and placed through ProcHelper.PlaceInCap on the
 * prop layer.
 */
using System;
using Framework;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace Code.ProcGen
{
    [Serializable]
    public class LandMarkStrategy : IBiomeStrategy
    {
        public ProcPrefab[] landmarks = new ProcPrefab[0];
        public ProcPrefab[] scatters = new ProcPrefab[0];
        public int minScatterElements = 10;
        public int maxScatterElements = 100;

        private int _worldLayer;
        private int _propLayer;

        private RaycastHit[] _hits;
        public void Generate(Vector3 capDirection, float capAngle, float sphereRadius, LayerMask raycastMask, Transform procRoot)
        {
            _hits = new RaycastHit[1];
            _worldLayer = LayerMask.NameToLayer(LayerName.World.ToString());
            _propLayer = LayerMask.NameToLayer(LayerName.Prop.ToString());

            // Unity's integer Random.Range excludes the maximum, so the defaults give 10 to 99
            // scatter attempts.
            int numElements = UnityEngine.Random.Range(minScatterElements, maxScatterElements);
            
            var scatterWeights = scatters.SelectList(x => x.Weight);
            var landmarkWeights = landmarks.SelectList(x => x.Weight);
            
            // The landmark is placed before any scatter, so it never lands on a scatter. A later
            // scatter is dropped without retry if its ray hits an object on the prop layer.
            ProcHelper.PlaceInCap(RandomUtils.Choose(landmarks, landmarkWeights), 
                _hits, capDirection, capAngle, sphereRadius, raycastMask, _propLayer, procRoot);
            
            for (int i = 0; i < numElements; i++)
            {
                ProcHelper.PlaceInCap(RandomUtils.Choose(scatters, scatterWeights), 
                    _hits, capDirection, capAngle, sphereRadius, raycastMask, _propLayer, procRoot);
            }
        }
    }
}
