/*
 * Networked player root: Awake caches the child camera, rigidbody and movement components and
 * registers with PlayerManager; Start names the object, activates one character model and moves
 * remote models onto the OtherPlayer layer; OnDestroy deregisters.
 */
using Framework;
using UnityEngine;

public class Player : NetworkBehaviour
{
	[SerializeField] private Transform _modelTransform = null;

	[SerializeField] private GameObject[] _possibleCharacters = null;

	/// <summary>
	/// Points from the player toward the world origin; a player at (0, -10, 0) has up (0, 1, 0).
	/// </summary>
	public Vector3 Up	=> -transform.position.normalized;

	public Quaternion WorldOrientation => Quaternion.LookRotation(Up) * Quaternion.Euler(90, 0, 0);

	public PlayerCamera Camera => _camera;

	public Rigidbody Rigidbody => _rigidbody;

	public PlayerMovement Movement => _movement;

	public Transform ModelTransform => _modelTransform;

	private PlayerCamera _camera;
	private Rigidbody _rigidbody;
	private PlayerMovement _movement;

	#region Unity

	void Awake()
	{
		_camera = GetComponentInChildren<PlayerCamera>();
		_rigidbody = GetComponentInChildren<Rigidbody>();
		_movement = GetComponentInChildren<PlayerMovement>();

		PlayerManager.Instance.RegisterPlayer(this);
	}

	void Start()
	{
		name = $"Player {Owner.ID} ({Owner.Name})";
		// The pick depends on World.Instance.Seed + Owner.ID; for example, seed 100 and owner 3
		// give 103.
		using (new TemporaryRandomSeed(World.Instance.Seed + Owner.ID))
		{
			// Picks a character at random for each player:
			int character = UnityEngine.Random.Range(0, _possibleCharacters.Length);
			for (int i = 0; i < _possibleCharacters.Length; i++)
			{
				// Exactly one model stays active; all the others are disabled.
				_possibleCharacters[i].SetActive(i == character);
			}
		}

		if (!IsLocal)
		{
			// Custom layer to prevent local player from colliding with other player models
			_modelTransform.gameObject.SetLayerRecursively(Layer.OtherPlayer);
		}

	}

	void OnDrawGizmos()
	{

	}

	void OnDestroy()
	{
		if (PlayerManager.HasInstance)
		{
			if (!Owner.IsNone)
			{
				PlayerManager.Instance.DeregisterPlayer(this);
			}
		}
	}

	#endregion
}
