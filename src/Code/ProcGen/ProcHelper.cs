/*
 * Places one instance of a ProcPrefab on the sphere's surface inside a cap. A random direction
 * within the cap is cast from the origin, and on an accepted hit the prefab is spawned at the hit
 * point, aligned to the surface, scaled and parented under procRoot. The return value tells
 * whether an instance was spawned.
 */
using Framework;
using UnityEngine;

namespace Code.ProcGen
{
    public static class ProcHelper
    {
        public static bool PlaceInCap(ProcPrefab template, RaycastHit[] hits, Vector3 capDirection, float capAngle,
            float sphereRadius, LayerMask raycastMask, int layer, Transform procRoot, bool force = false)
        {
            var rndDirection = RandomUtils.OnUnitSphereCap(capDirection, capAngle);

            if (!Physics.Raycast(new Ray(Vector3.zero, rndDirection),
                    out hits[0], sphereRadius * 2, raycastMask, QueryTriggerInteraction.Ignore))
            {
                Debug.LogError("No hits");
                return false;
            }

            RaycastHit hit = hits[0];

            // Hitting an object already on the target layer, such as an earlier prop, rejects the
            // spot unless force is set. The shown callers ignore the result, so a rejected spot is
            // not retried.
            if (hit.transform.gameObject.layer == layer && !force) return false;

            // Euler(90,0,0) turns local up onto the look axis, so the instance's up axis follows
            // hit.normal.
            Quaternion spawnRotation = Quaternion.LookRotation(hit.normal) * Quaternion.Euler(90, 0, 0);

            Vector3 scaleV3 = Vector3.one;

            var spawnPosition = hit.point;
            GameObject go =
                GameObject.Instantiate(template.Prefab, spawnPosition, spawnRotation, procRoot);

            // Only the root object gets the layer; child objects keep the prefab's own layers.
            go.gameObject.layer = layer;
            if (template.ScaleNonUniformly)
            {
                scaleV3 = RandomUtils.GetRandomVector3();
                scaleV3.x = scaleV3.x * (template.MaxScale - template.MinScale) + template.MinScale;
                scaleV3.y = scaleV3.y * (template.MaxScale - template.MinScale) + template.MinScale;
                scaleV3.z = scaleV3.z * (template.MaxScale - template.MinScale) + template.MinScale;
            }
            else
            {
                scaleV3 = Random.Range(template.MinScale, template.MaxScale) * Vector3.one;
            }

            go.transform.localScale = scaleV3;

            foreach (var renderer in go.GetComponentsInChildren<Renderer>())
            {
                renderer.gameObject.isStatic = true;
            }

            return true;
        }
    }
}
