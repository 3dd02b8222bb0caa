/*
 * Plays jump, footstep and landing sounds from a child PlayerMovement's state: the jump sound
 * through OnJump, subscribed in Awake, and the others polled in Update. While grounded and moving
 * laterally faster than the threshold, a timer counts down and plays a footstep each time it drops
 * below zero, then rerolls from the cooldown range. Any other state rerolls it.
 */
using Framework;
using SoundManager;
using UnityEngine;

public class PlayerSounds : MonoBehaviour
{
    [SerializeField]
    private FloatRange _footStepCooldown;
    [SerializeField]
    private float _footstepVelocityThreshold;
    [SerializeField]
    private SoundManager.EffectSoundBank _footstepSound;
    [SerializeField]
    private SoundManager.EffectSoundBank _landingSound;
    [SerializeField]
    private SoundManager.EffectSoundBank _jumpSound;
    [SerializeField]
    private float _landingVelocityThreshold;

    private float _footStepTimer;
    
    private PlayerMovement _playerMovement;
    private float _lastVerticalVelocity;
    private bool _wasGrounded;

    private void Awake()
    {
        _playerMovement = GetComponentInChildren<PlayerMovement>();

        _playerMovement.OnJump += () => _jumpSound.Play();
    }

    private void Update()
    {
        if (_playerMovement.IsGrounded)
        {
            // Squared lengths are compared to skip a square root, so a threshold of 2 means a
            // squared XZ speed above 4.
            if (_playerMovement.Velocity.ToVector2XZ().sqrMagnitude >
                _footstepVelocityThreshold * _footstepVelocityThreshold)
            {
                _footStepTimer -= Time.deltaTime;

                if (_footStepTimer < 0f)
                {
                    _footstepSound.Play();
                    _footStepTimer = _footStepCooldown.ChooseRandom();
                }
            }
            else
                _footStepTimer = _footStepCooldown.ChooseRandom();
        }
        else
        {
            _footStepTimer = _footStepCooldown.ChooseRandom();
        }

        // Landing uses last frame's y velocity because the grounded simulation step strips
        // vertical velocity on contact.
        if (!_wasGrounded &&
            _playerMovement.IsGrounded &&
            _lastVerticalVelocity < -_landingVelocityThreshold)
            _landingSound.Play();
        
        _wasGrounded = _playerMovement.IsGrounded;
        _lastVerticalVelocity = _playerMovement.Velocity.y;
    }
}
