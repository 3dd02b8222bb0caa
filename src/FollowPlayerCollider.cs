/*
 * Each physics step moves a 10×1×10 object to the world-radius point in the local player's
 * direction from the centre, aligned with the player's up.
 */
using UnityEngine;

public class FollowPlayerCollider : MonoBehaviour {
    void FixedUpdate() {
        Player player = PlayerManager.LocalPlayer;
        if (player != null) {
            transform.position = -player.Up * World.Instance.Radius;
            transform.rotation = Quaternion.LookRotation(player.Up) * Quaternion.Euler(90, 0, 0);
            transform.localScale = new Vector3(10f, 1f, 10f);
        }
    }
}
