/*
 * Turns mouse and keyboard input into player rotation, camera pitch and movement, only on the
 * owning client. Each frame, yaw is re-read from the camera's facing in the player's surface frame
 * and mouse deltas are added, while WASD and Space go to PlayerMovement.
 */
using Framework;
using UnityEngine;

public class PlayerInput : NetworkBehaviour
{
	[SerializeField] private float _mouseSensitivity = 3.0f;

	private Player _player;

	/// <summary>
	/// Static, so the cursor lock is shared by all instances; Awake sets it outside the editor.
	/// </summary>
	private static bool _lockCursor = false;
	private float _escapeKeyDownTime = 0;
	private bool _escapePressedWhilePaused = false;

	private float _pitch;
	private float _yaw;
	public Vector3 rot;

	void Awake()
	{
		if (!Runtime.IsEditor)
		{
			_lockCursor = true;
		}

		_player = GetComponent<Player>();
	}

	void Update()
	{
		if (!IsMine) { return; }

		Cursor.lockState = _lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
		Cursor.visible = !_lockCursor;

		Vector3 localForward = Quaternion.Inverse(Quaternion.LookRotation(_player.Up) * Quaternion.Euler(90, 0, 0)) * _player.Camera.MainCamera.transform.forward;
		// Atan2(x, z) gives 0° for local forward (0, 0, 1) and 90° for (1, 0, 0).
		_yaw = Mathf.Atan2(localForward.x, localForward.z) * Mathf.Rad2Deg;

		if (_lockCursor)
		{
			Vector2 mouseMovement = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y") * (GameSettings.InvertMouse ? 1 : -1));
			// With the default 0.33333 setting, the Lerp gives about 0.567; times 3, that is about
			// 1.7 per mouse unit.
			mouseMovement *= Mathf.Lerp(0.1f, 1.5f, GameSettings.MouseSensitivity) * _mouseSensitivity;

			_pitch += mouseMovement.y;
			_yaw += mouseMovement.x;
		}

		_pitch = Mathf.Clamp(_pitch, -89.9f, 89.9f);

		// Rotate the player object to align with it's position
		_player.transform.rotation = Quaternion.LookRotation(_player.Up) * Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, _yaw, 0);

		// Rotate the camera to be perpendicular to the player model's up direction 
		_player.Camera.transform.localRotation = Quaternion.Euler(_pitch, 0, 0);


		Vector3 input = Vector3.zero;

		// Keys add up without normalising; W and D together give (1, 0, 1), and W with S cancel
		// out.
		if (Input.GetKey(KeyCode.W)) { input += Vector3.forward; }
		if (Input.GetKey(KeyCode.A)) { input += Vector3.left; }
		if (Input.GetKey(KeyCode.S)) { input += Vector3.back; }
		if (Input.GetKey(KeyCode.D)) { input += Vector3.right; }

		if (Input.GetKeyDown(KeyCode.Space))
		{
			_player.Movement.TryJump();
		}

		_player.Movement.Move(input);

		// Lock changes here reach the cursor at the top of the next Update.
		if (Keyboard.GetKeyDown(KeyCode.Escape))
		{
			_lockCursor = false;
		}

		if (Mouse.GetButtonUp(Mouse.Button.Left))
		{
			_lockCursor = true;
		}
	}

	void OnDrawGizmos()
	{
		
	}
}
