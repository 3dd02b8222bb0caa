/*
 * Awake enables the child cameras' objects for the local owner's player only and disables them for
 * remote ones; cameras already inactive at Awake are not found.
 */
using UnityEngine;

public class PlayerCamera : MonoBehaviour
{
	[SerializeField] private Camera _mainCamera = null;

	public Camera MainCamera => _mainCamera;

	private Camera[] _cameras;
	private Player _player;

	void Awake()
	{
		_player = GetComponentInParent<Player>();
		_cameras = GetComponentsInChildren<Camera>();
		for (int i = 0; i < _cameras.Length; i++)
		{
			// local player gets cameras;
			// remote players get none;
			_cameras[i].gameObject.SetActive(_player.Owner.IsLocal);
		}
	}
}
