/*
 * Each LateUpdate, aims this transform at the local player's rigidbody transform, and does nothing
 * while no local player exists.
 */
using UnityEngine;

namespace Code
{
    public class DirectionalLightingLooker : MonoBehaviour
    {
        public void LateUpdate()
        {
            Player player = PlayerManager.LocalPlayer;

            if (player)
                transform.LookAt(player.Rigidbody.transform);
        }
    }
}
