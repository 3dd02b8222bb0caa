/*
 * Holds the world radius and a seed parsed from the joined match's name. It computes spawn poses
 * on the sphere of that radius around the origin, with Random seeded from the player ID.
 */
using Framework;
using UnityEngine;

public class World : NetworkSingleton<World>
{
    [SerializeField]
    private float _radius;
    private int _seed;

    public int Seed => _seed;
    public float Radius => _radius;

    private void Start()
    {
        Network.OnJoinedMatch += match =>
        {
            Debug.Log("Joined match: " + match.Name);
            _seed = int.Parse(match.Name);
        };
    }

    public void GetPlayerSpawnPoint(PlayerID playerID, out Vector3 position, out Quaternion rotation)
    {
        using (new TemporaryRandomSeed(playerID.ID))
        {
            position = Random.onUnitSphere * _radius;
            // Forward aims at the origin, the 90 degree pitch turns local up toward it, and then a
            // random yaw is applied.
            rotation = Quaternion.LookRotation(-position.normalized) * Quaternion.Euler(90f, 0f, 0f) * Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        }
    }
}
