/*
 * Animates a pivot from how this object actually moved. Each LateUpdate measures velocity from the
 * position change since the previous frame and removes the part along player.Up. It then bobs the
 * pivot on a sine wave around its starting local position and tilts it by that lateral speed and
 * direction. Start captures the starting pivot position and the first previous position, which
 * LateUpdate relies on.
 */
using Framework;
using UnityEngine;

namespace Code
{
    public class AnimalHoverAnims : MonoBehaviour
    {
        [SerializeField]
        private Player player;

        [SerializeField]
        private float _maxPitchSpeed = 7f;
        [SerializeField]
        private float _maxPitchAngle = 30;
        
        [SerializeField]
        private float _maxRollSpeed = 7f;
        [SerializeField]
        private float _maxRollAngle = 30;
        
        [SerializeField]
        private Transform pivot;
        [SerializeField]
        public float idleHoverOffset;
        [SerializeField]
        public float idleHoverCycleTime;

        private float _pitch, _roll;
        private float _targetPitch;

        private PlayerMovement _movement;
        private Vector3 _initialLocalPosition;
        private Vector3 _previousPosition;

        private void Start()
        {
            _movement = player.Movement;
            _initialLocalPosition = pivot.localPosition;
            _previousPosition = transform.position;
        }

        public void LateUpdate()
        {
            // Velocity is a finite difference: moving 0.1 units in a 0.02 s frame gives 5 units
            // per second.
            Vector3 velocity = _previousPosition.To(transform.position) / Time.deltaTime;
            velocity -= Vector3.Project(velocity, player.Up);
            
            float speed = velocity.magnitude;
            DoHover(speed);
            DoTiltAndRoll(speed, velocity);

            _previousPosition = transform.position;
        }

        private void DoTiltAndRoll(float speed, Vector3 velocity)
        {
            float dotF = -Vector3.Dot(velocity.normalized, player.transform.forward);
            float dotR = Vector3.Dot(velocity.normalized, player.transform.right);

            // The target angle scales with speed up to the max speed. At speed 3.5 with max 7,
            // moving straight forward gives dotF -1 and a target pitch of -15 degrees, which
            // _pitch moves toward through MathUtils.Approach.
            _pitch = MathUtils.Approach(_pitch, Mathf.InverseLerp(0f, _maxPitchSpeed, speed) * dotF * _maxPitchAngle, 5f);
            _roll = MathUtils.Approach(_roll, Mathf.InverseLerp(0f, _maxRollSpeed, speed) * dotR * _maxRollAngle, 5f);

            pivot.localRotation = Quaternion.Euler(_pitch, 0, _roll);
        }

        private void DoHover(float speed)
        {
            // Bobs with amplitude idleHoverOffset plus a fixed 0.5 lift, so an offset of 0.2 keeps
            // the pivot between 0.3 and 0.7 above its start.
            pivot.localPosition = _initialLocalPosition + Mathf.Sin(Time.time * idleHoverCycleTime) * Vector3.up * idleHoverOffset + Vector3.up * 0.5f;
        }
    }
}
