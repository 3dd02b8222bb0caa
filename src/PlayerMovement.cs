/*
 * Moves a player body whose up points toward the world origin, so gravity pulls away from it.
 * Move, StopMoving and TryJump only record input and a timestamp. Each FixedUpdate,
 * SimulateMovement turns that input into a velocity with friction, acceleration caps, gravity and
 * ShouldJumpNow's grace windows, then probes the ground at the predicted position with
 * DetectGround, pushes the body out of overlaps with ResolveCollisions and moves the rigidbody.
 * Ground state (_isGrounded, _lastGroundNormal, _lastGroundedTime) carries into the next step.
 * Every instance simulates, received network state overwrites pose, velocity and input, and a
 * teleport index drops states sent before the latest Teleport.
 */
using System;
using Framework;
using UnityEngine;

public class PlayerMovement : NetworkBehaviour
{
    /// <summary>
    /// Used, plus one, as the overlap sphere radius in ResolveCollisions.
    /// </summary>
    public const float PLAYER_RADIUS = 0.5f;
    public const float PLAYER_HEIGHT = 2f;

    // Serialized fields.

    [Header("Camera"), SerializeField]
    private float _upwardCameraSmoothing = 10f;

    [SerializeField]
    private float _downwardCameraSmoothing = 15f;

    [SerializeField]
    private float _lateralCameraSmoothing = 20f;
    
    [Header("Lateral Movement"), SerializeField]
    private float _groundFriction = 8;

    [SerializeField]
    private float _groundAcceleration = 60;

    [SerializeField]
    private float _maxVelocityGround = 7;

    [SerializeField]
    private float _airAcceleration = 20;

    [SerializeField]
    private float _maxVelocityAir = 7;
    
    [Header("Vertical Movement"), SerializeField]
    private float _gravityMultiplier = 2.5f;

    [SerializeField]
    private float _terminalVelocity = 15;

    [SerializeField]
    private float _jumpVelocity = 7.0f;
    
    [SerializeField]
    private float _jumpGraceTime = 0.2f;
    
    [Header("Slopes"), SerializeField]
    private float _stepHeight = 0.5f;
    
    [SerializeField]
    private float _maxStepAngle = 65f;

    [SerializeField]
    private float _maxJumpAngle = 65f;
    
    [SerializeField]
    private float _minSlidingAngle = 45f;

    [SerializeField]
    private float _maxSlideVelocity = 7f;
    
    /// <summary>
    /// Layers tested by every ground cast, headroom sphere, edge ray and overlap query.
    /// </summary>
    [SerializeField]
    private LayerMask _collisionMask;
    
    // Constants.

    private const float MAX_CAMERA_DISPLACEMENT = 0.4f;
    private const float DESYNC_TELEPORT_DISTANCE = 3f;
    
    // Private fields.

    private Player _player;
    private Rigidbody _rigidbody;
    private Vector3 _inputDirection;
    private Collider _playerCollider;
    /// <summary>
    /// Edge collider from the last step-up, possibly null; ResolveCollisions adds pushes from this
    /// collider to _verticalCameraOffset.
    /// </summary>
    private Collider _steppedEdgeCollider;

    private Vector3 _velocity;
    private float _cameraHeight, _verticalCameraOffset;
    private bool _isGrounded;
    private float _eyeHeight;
    private Vector3 _gravity;
    /// <summary>
    /// Recomputed at the start of each fixed step, and every vertical projection and height here is
    /// measured along it.
    /// </summary>
    private Vector3 _up;
    /// <summary>
    /// Starts as world up so that ShouldJumpNow's slope test has a value before any ground is
    /// found.
    /// </summary>
    private Vector3 _lastGroundNormal = Vector3.up;

    /// <summary>
    /// Shared result buffers for the non-allocating queries; hits beyond 64 are not returned.
    /// </summary>
    private RaycastHit[] _raycastHitBuffer = new RaycastHit[64];
    private Collider[] _colliderBuffer = new Collider[64];
    
    /// <summary>
    /// Negative infinity makes the grace-time tests fail until real input and ground contact occur,
    /// since Time.time minus negative infinity is infinite.
    /// </summary>
    private float _lastGroundedTime = float.NegativeInfinity, _jumpInputTime = float.NegativeInfinity, _lastJumpTime = float.NegativeInfinity;

    // Network teleport.

    private byte _teleportIndex;
    /// <summary>
    /// Time of the last accepted state or Teleport; an incoming state needs a strictly later
    /// timestamp.
    /// </summary>
    private double _lastStateRecievedTime;
    private Vector3 _lastReceivedPosition, _lastReceivedVelocity, _lastReceivedInputDirection;
    private Quaternion _lastReceivedRotation;
    
    // Public accessors and events.

    public bool IsGrounded => _isGrounded;
    public Vector3 Velocity => _velocity;
    public Vector3 LastRecievedVelocity => _lastReceivedVelocity;
    public Collider Collider => _playerCollider;
    public event Action OnJump;

    // Methods.
    
    private void Awake()
    {
        _player = GetComponentInParent<Player>();
        _playerCollider = GetComponentInChildren<Collider>();
        _rigidbody = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        // The camera height starts at world y plus the fixed eye height of 1.75.
        _eyeHeight = 1.75f;
        _cameraHeight = transform.position.y + _eyeHeight;
        
        // Without IsLocal the rigidbody is made kinematic, so the physics solver does not move it;
        // its pose comes from MovePosition and received states.
        if (!IsLocal)
            _rigidbody.isKinematic = true;
    }

    /// <summary>
    /// The direction is in this transform's local space and is normalized later, so only its
    /// direction counts, and zero means no acceleration.
    /// </summary>
    public void Move(Vector3 relativeDirection) => _inputDirection = relativeDirection;
    public void StopMoving() => _inputDirection = Vector3.zero;

    public void TryJump()
    {
        // Only the time is stored; the jump happens in a later fixed step while it is still within
        // _jumpGraceTime of this press.
        _jumpInputTime = Time.time;
    }
    
    private void LateUpdate()
    {
        // Instances without IsMine get their camera snapped, while the owner's camera is placed at
        // eye height along this body's own up axis.
        if (!IsMine)
        {
            SnapCameraPosition();
            return;
        }
        
        _player.Camera.transform.position = _rigidbody.position + _rigidbody.transform.up * _eyeHeight;
    }

    private void FixedUpdate()
    {
        SimulateMovement();
        // After simulating, the player root takes this transform's pose, and this transform's
        // local rotation and the model's local pose are reset to identity.
        _player.transform.SetPositionAndRotation(transform.position, transform.rotation, true);
        _rigidbody.transform.localRotation = Quaternion.identity;
        _player.ModelTransform.localPosition = Vector3.zero;
        _player.ModelTransform.localRotation = Quaternion.identity;
    }

    private void SimulateMovement()
    {
        // Up is the unit direction toward the origin. A body at (0, -50, 0) gets (0, 1, 0) and,
        // with multiplier 2.5, a gravity of (0, -24.525, 0).
        _up = -transform.position.normalized;

        _gravity = _up * (-9.81f * _gravityMultiplier);
        // Input is turned into world space and normalized, so diagonal input is no faster.
        Vector3 inputGoal = transform.TransformDirection(_inputDirection).normalized;
        
        // This is the lateral part of the last step's velocity; the vertical part is added back
        // after acceleration.
        Vector3 previousLateralVelocity = _velocity - Vector3.Project(_velocity, _up);

        // Lateral movement.
        if (_isGrounded)
        {
            // _isGrounded here is the result of the previous step's ground check.
            _lastGroundedTime = Time.time;
            
            if (previousLateralVelocity.magnitude != 0f)
            {
                // Friction removes a share of speed proportional to speed. At 7 units/s, friction
                // 8 and a 0.02 s step remove 1.12, leaving 5.88, and speed never goes below zero.
                float deltaSpeed = previousLateralVelocity.magnitude * _groundFriction * Time.deltaTime;
                float acceleratedSpeed = Mathf.Max(previousLateralVelocity.magnitude - deltaSpeed, 0);
                previousLateralVelocity *= acceleratedSpeed / previousLateralVelocity.magnitude;
            }

            previousLateralVelocity = ApplyAcceleration(inputGoal, previousLateralVelocity, _groundAcceleration, _maxVelocityGround);
            
            // Determine desired lateral velocity and project onto ground to determine speed slowdown due to angles.
            Vector3 desiredVelocity = (inputGoal - Vector3.Project(inputGoal, _lastGroundNormal)).normalized;

            // When the input, flattened onto the last ground plane, points downhill, its downward
            // part scaled by lateral speed is added so the body follows the slope instead of
            // leaving it.
            if (GetVerticalProjection(desiredVelocity) < 0f)
                previousLateralVelocity += Vector3.Project(desiredVelocity, _up) * previousLateralVelocity.magnitude;
        }
        else
        {
            previousLateralVelocity = ApplyAcceleration(inputGoal, previousLateralVelocity, _airAcceleration, _maxVelocityAir);
        }
        
        // Keeps the vertical part of the previous velocity untouched by the lateral steps.
        _velocity = previousLateralVelocity + Vector3.Project(this._velocity, _up);
        
        // Vertical movement.
        if (ShouldJumpNow())
        {
            _lastJumpTime = Time.time;

            // A jump replaces, rather than adds to, the vertical velocity, so downward speed does
            // not weaken it.
            _velocity -= Vector3.Project(_velocity, _up);
            _velocity += _up * _jumpVelocity;
            
            OnJump?.Invoke();
        }else
            _velocity += _gravity * Time.deltaTime;

        // Ground is probed where this step's velocity would carry the body, not at its current
        // spot.
        _isGrounded = DetectGround(transform.position + _velocity * Time.deltaTime, out Vector3 groundNormal, out float maxHeight, out Rigidbody groundRigidbody, out Collider edgeCollider);

        if (_isGrounded)
        {
            _lastGroundNormal = groundNormal;

            // transform.position is the capsule bottom, and heights grow toward the origin.
            float capsuleBottomHeight = GetVerticalHeight(transform.position);
            float verticalVelocity = GetVerticalProjection(_velocity);
        
            // Snaps only when the ground top lies above where the bottom will be after this step
            // and the body is not rising, so a jump can leave the ground.
            if (maxHeight > capsuleBottomHeight + verticalVelocity * Time.deltaTime
                && verticalVelocity <= 0f)
            {
                // Remove all y velocity so that you don't bounce up when walking onto a higher floor.
                _velocity -= Vector3.Project(_velocity, _up);

                float normalAngle = Vector3.Angle(_up, _lastGroundNormal);
                
                // Surfaces up to _maxStepAngle are steppable. With a bottom height of -50 and
                // ground at -49.7, the body rises 0.3 along up, because 0.3 is under the 0.5 step
                // height.
                if (normalAngle <= _maxStepAngle)
                {
                    _steppedEdgeCollider = edgeCollider;
                    
                    float stepAmount = maxHeight - capsuleBottomHeight;
                    if (stepAmount > 0 && stepAmount < _stepHeight)
                        transform.position += _up * stepAmount;
                }
                
                // Steep ground without an edge adds a downhill push each step. At 60 degrees with
                // a 45 degree minimum, t is 15/45, so 7/3 units/s is added along the tangential
                // gravity.
                if (normalAngle > _minSlidingAngle && edgeCollider == null)
                {
                    // Determine gravity acting laterally and slide accordingly.
                    Vector3 tangentialGravity = _gravity - Vector3.Project(_gravity, _lastGroundNormal);
                    float slideVelocity = Mathf.Lerp(0f, _maxSlideVelocity, (normalAngle - _minSlidingAngle)/(90f - _minSlidingAngle));
                    _velocity += tangentialGravity.normalized * slideVelocity;
                }
            }
        }

        // Clamps the vertical speed to the terminal value in both directions; a 7 units/s jump is
        // below the default 15.
        var vertical = Vector3.Project(_velocity, _up);
        _velocity -= vertical;
        _velocity += Vector3.ClampMagnitude(vertical, _terminalVelocity);
        
        Vector3 position = transform.position + _velocity * Time.deltaTime;
        position = ResolveCollisions(position, out Vector3 collisionNormal);
        // Both the rigidbody and the transform get the resolved position, so the next step starts
        // from it.
        _rigidbody.MovePosition(position);
        transform.position = position;
        
        // Determine collision velocity affect.
        Vector3 lateralCollisionNormal = collisionNormal - Vector3.Project(collisionNormal, _up);
        // The lateral push from collisions turns into velocity weighted by the squared alignment
        // with input. A 0.01 push against input held straight into a wall, over 0.02 s, adds 0.5
        // units/s along the push; input along the wall adds nothing.
        float collisionNormalDot = Vector3.Dot(lateralCollisionNormal.normalized, inputGoal);
        _velocity += lateralCollisionNormal * collisionNormalDot * collisionNormalDot / Time.deltaTime;
    }

    /// <summary>
    /// Reports whether ground lies within step height above the given foot point. groundHeight is
    /// the highest accepted hit, and normal and groundRigidbody come from that hit. edgeCollider is
    /// set only when a straight ray there disagrees with the cast's normal.
    /// </summary>
    private bool DetectGround(Vector3 center, out Vector3 normal, out float groundHeight, out Rigidbody groundRigidbody, out Collider edgeCollider)
    {
        Vector3 colliderPosition = center;
        RaycastHit raycastHit;
        
        // Perform multiple raycasts at different angles to sense for stairs and steep ramps.
        const int quadrants = 10;
        
        bool successfulHit = false;
        groundHeight = Single.NegativeInfinity;
        normal = _up;
        groundRigidbody = null;
        edgeCollider = null;
        
        for (int step = 0; step < quadrants; step++)
        {
            // Sweeps from stepHeight + 0.01 above the point down by stepHeight, so only surfaces
            // from about 0.01 to stepHeight + 0.01 above it are found.
            Vector3 start = (center + _up * (_stepHeight + 0.01f));
            // Ten thin slabs rotated 9, 27, ... 171 degrees about the local y axis form spokes
            // across a circle of radius 0.49. Each slab is about 0.154 wide, since 0.49 times nine
            // degrees in radians is about 0.077.
            Quaternion rotation = transform.rotation *  (Quaternion.Euler(0, 180f / quadrants * (step + 0.5f), 0));
            Vector3 halfExtents = new Vector3(0.49f, 0.005f, 0.49f * (90f / quadrants * Mathf.Deg2Rad));
            int hitCount = Physics.BoxCastNonAlloc(start, halfExtents, -_up, _raycastHitBuffer, rotation, _stepHeight, _collisionMask, QueryTriggerInteraction.Ignore);
            
            for(int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = _raycastHitBuffer[i];
                var hitHeight = GetVerticalHeight(hit.point);

                // Skips three kinds of hit: the result a cast gives for colliders already
                // overlapping the slab at the start, any hit not higher than the best so far, and
                // hits with solid geometry one step height above them, where the body would not
                // fit.
                if ((hit.distance == 0f && hit.point == Vector3.zero && hit.normal == _up) ||
                    hitHeight <= groundHeight ||
                    Physics.CheckSphere(hit.point + _up * _stepHeight, 0.01f, _collisionMask)) continue;

                raycastHit = hit;
                groundRigidbody = raycastHit.rigidbody;
                colliderPosition = raycastHit.point;
                groundHeight = GetVerticalHeight(raycastHit.point);
                normal = raycastHit.normal;
                successfulHit = true;
            }
        }

        // The ray starts 0.1 above the chosen point and reaches 0.1 below it. A different normal
        // means the slab touched an edge, so the surface normal under the point replaces it.
        if (successfulHit && Physics.Raycast(new Ray(colliderPosition + _up * 0.1f, -_up), out raycastHit, 0.2f, _collisionMask, QueryTriggerInteraction.Ignore) && normal != raycastHit.normal)
        {
            normal = raycastHit.normal;
            edgeCollider = raycastHit.collider;
        }
        
        return successfulHit;
    }

    /// <summary>
    /// Repeats overlap tests up to the default solver iteration count and stops early once an
    /// iteration moves nothing; collisionResponse is the summed displacement applied.
    /// </summary>
    private Vector3 ResolveCollisions(Vector3 position, out Vector3 collisionResponse)
    {
        collisionResponse = Vector3.zero;
        
        // Resolve collisions.
        for (int i = 0; i < Physics.defaultSolverIterations; i++)
        {
            bool hasHitSomething = false;
            // This sphere reaches from one unit below to one unit above the body centre plus the
            // player radius, covering the whole 2-unit capsule.
            int collidersFound = Physics.OverlapSphereNonAlloc(position + _up * 1f, PLAYER_RADIUS + 1f, _colliderBuffer, _collisionMask, QueryTriggerInteraction.Ignore);
            
            for (int index = 0; index < collidersFound; index++)
            {
                // Get relevant collider.
                Collider hitCollider = _colliderBuffer[index];

                // Inactive, disabled, trigger and ignored colliders are skipped.
                if (hitCollider.gameObject.activeInHierarchy == false ||
                    hitCollider.enabled == false ||
                    hitCollider.isTrigger || 
                    Physics.GetIgnoreCollision(hitCollider, _playerCollider))
                    continue;
                
                // Calculate collision resolution.
                Transform playerColliderTransform = _playerCollider.transform;
                // Penetration is tested with the player collider placed at the candidate position,
                // not where it is now.
                Vector3 playerColliderPosition = position + playerColliderTransform.rotation * playerColliderTransform.localPosition;
                
                if (!Physics.ComputePenetration(_playerCollider, playerColliderPosition, playerColliderTransform.rotation, hitCollider, hitCollider.transform.position, hitCollider.transform.rotation, out Vector3 separationDirection, out float penetrationDistance))
                    continue;
            
                // Apply collision resolution.
                Rigidbody hitRigidbody = hitCollider.GetComponentInParent<Rigidbody>();

                Vector3 positionDifference = Vector3.zero;
                
                if (hitRigidbody != null)
                {
                    // Displacement is split by mass. Player mass 1 and body mass 3 give massScale
                    // 0.25, so with 0.04 penetration and a 0.02 s step the player moves 0.03 and
                    // the body gains 0.5 units/s in the opposite direction.
                    float massScale = _rigidbody.mass / (_rigidbody.mass + hitRigidbody.mass);
                    
                    hitRigidbody.velocity += (-separationDirection * penetrationDistance) * massScale / Time.deltaTime;
                    
                    positionDifference += separationDirection * penetrationDistance * (1f - massScale);
                }else
                    positionDifference += separationDirection * penetrationDistance;
                
                // If the player steps on the edge of a platform, adjust the height of the camera accordingly.
                if (hitCollider == _steppedEdgeCollider)
                {
                    // Uses the world y of the push.
                    _verticalCameraOffset += positionDifference.y;
                }

                position += positionDifference;
                collisionResponse += positionDifference;
                hasHitSomething = true;
            }

            if(!hasHitSomething)
                break;
        }
        
        return position;
    }

    private bool ShouldJumpNow()
    {
        // The order of checks does not matter. All must pass: not rising, this input not used yet,
        // input and last ground contact both within the grace time, and the ground not too steep.
        // Removing the vertical velocity on the ground leaves a rounding residue, which is not rising.
        if (GetVerticalProjection(_velocity) > 0.001f)
            return false;
        
        if (_lastJumpTime > _jumpInputTime)
            return false;
        
        // With input at 10.00, last ground contact at 9.90 and the time now 10.15, the input check
        // passes but contact is 0.25 old, so there is no jump.
        if(Time.time - _jumpInputTime > _jumpGraceTime)
            return false;
        
        if(Time.time - _lastGroundedTime > _jumpGraceTime)
            return false;

        if (Vector3.Angle(_up, _lastGroundNormal) > _maxJumpAngle)
            return false;
            
        return true;
    }
    
    /// <summary>
    /// Adds acceleration along direction only until the speed along it reaches maxVelocity, then
    /// caps the whole length.
    /// </summary>
    private Vector3 ApplyAcceleration(Vector3 direction, Vector3 previousVelocity, float acceleration, float maxVelocity)
    {
        float velocityProduct = Vector3.Dot(previousVelocity, direction);
        float accelerationMagnitude = acceleration * Time.deltaTime;

        // With acceleration 60 over 0.02 s the step is 1.2. At 6.5 along the direction only 0.5 is
        // added, and above the cap the step turns negative and slows the body along the direction.
        if (velocityProduct + accelerationMagnitude > maxVelocity)
            accelerationMagnitude = maxVelocity - velocityProduct;
            
        return Vector3.ClampMagnitude(previousVelocity + direction * accelerationMagnitude, maxVelocity);
    }
    
    private void UpdateCameraPosition()
    {
        // Get the current height of the camera relative to the player. Subtract the displacement due to stepped edges to remove cam jittering.
        float currentHeight = _rigidbody.position.y + _eyeHeight - _verticalCameraOffset;
        
        // Smooth camera. Downwards and upwards smoothing are different to prevent jarring cam moves due to steps.
        if (_cameraHeight > currentHeight)
            _cameraHeight = Mathf.Lerp(_cameraHeight, currentHeight, 1f - Mathf.Exp(-_downwardCameraSmoothing * Time.deltaTime));
        else
            _cameraHeight = currentHeight;

        _verticalCameraOffset = Mathf.Lerp(_verticalCameraOffset, 0f, 1f - Mathf.Exp(-_upwardCameraSmoothing * Time.deltaTime));
        
        // Clamp cam to never deviate more than a max displacement value the real pos.
        _cameraHeight = Mathf.Clamp(_cameraHeight, transform.position.y + _eyeHeight - MAX_CAMERA_DISPLACEMENT, transform.position.y + _eyeHeight + MAX_CAMERA_DISPLACEMENT);

        Vector3 cameraLateralPosition = _player.Camera.transform.position.WithY(0f);
        Vector3 playerLateralPosition = new Vector3(_rigidbody.position.x, 0f, _rigidbody.position.z);
        
        // Displace cam laterally if they are too far away.
        Vector3 difference = playerLateralPosition - cameraLateralPosition;
        
        if (difference.magnitude > MAX_CAMERA_DISPLACEMENT)
            cameraLateralPosition = playerLateralPosition - difference.normalized * MAX_CAMERA_DISPLACEMENT;
        
        cameraLateralPosition = Vector3.Lerp(cameraLateralPosition, playerLateralPosition, 1f - Mathf.Exp(-_lateralCameraSmoothing * Time.deltaTime));
        
        _player.Camera.transform.position = new Vector3(cameraLateralPosition.x, _cameraHeight, cameraLateralPosition.z);
    }
    
    /// <summary>
    /// Puts the camera at this transform's pose with the fixed eye height added to world y, and
    /// clears the stepped-edge camera offset.
    /// </summary>
    private void SnapCameraPosition()
    {
        _verticalCameraOffset = 0f;
        _cameraHeight = transform.position.y + _eyeHeight;
        
        _player.Camera.transform.position = transform.position.WithY(_cameraHeight);
        _player.Camera.transform.rotation = transform.rotation;
    }
    
    /// <summary>
    /// Equals the dot product with _up because _up has unit length; (0, -3, 0) against up (0, 1, 0)
    /// gives -3.
    /// </summary>
    private float GetVerticalProjection(Vector3 vector)
    {
        float dot = Vector3.Dot(vector, _up);
        return (dot * _up).magnitude * Mathf.Sign(dot);
    }
    
    /// <summary>
    /// Height is minus the distance from the origin, so moving toward the origin raises it: a point
    /// 49.7 away is 0.3 higher than one 50 away.
    /// </summary>
    private float GetVerticalHeight(Vector3 point)
    {
        return -point.magnitude;
    }

    // Network teleport.
    
    public void Teleport(Vector3 position, Quaternion rotation)
    {
        // A new index makes receivers that take this state reject any state still carrying the
        // previous index.
        _teleportIndex = (byte)MathUtils.Wrap(_teleportIndex + 1, 0, 255);
        // Sets the received time and values locally too, so this instance also drops older states
        // and restarts from rest.
        _lastStateRecievedTime = Network.SynchronizedTime;
        _lastReceivedPosition = position;
        _lastReceivedRotation = rotation;
        _lastReceivedVelocity = Vector3.zero;
        _lastReceivedInputDirection = Vector3.zero;

        transform.position = position;
        transform.rotation = rotation;
        _player.ModelTransform.position = position;
        _player.ModelTransform.rotation = rotation;
        _velocity = _lastReceivedVelocity;
        _inputDirection = _lastReceivedInputDirection;

        // Root pose and camera move at once, with no smoothing.
        _player.transform.SetPositionAndRotation(position, rotation, true);
        SnapCameraPosition();
    }
    
    /// <summary>
    /// Field order here must match the reads in RecieveNetworkState: index, position, rotation,
    /// velocity, input.
    /// </summary>
    protected override void SendNetworkState(DataStream stream)
    {
        stream.Write(_teleportIndex);
        stream.Write(transform.position);
        stream.Write(transform.rotation);
        stream.Write(_velocity);
        stream.Write(_inputDirection);
    }

    protected override void RecieveNetworkState(DataStream stream, double timestamp)
    {
        // Wrap example: stored 254 and received 1 give (sbyte)(-253) = 3, which is accepted;
        // stored 5 and received 3 give -2, which is rejected.
        byte latestTeleportIndex = stream.Read<byte>();

        // Accepts a state only if its teleport index is not older, counting across the byte's wrap,
        // and it is newer in time. When rejected, the rest of the stream is left unread.
        if ((sbyte)(latestTeleportIndex - _teleportIndex) >= 0 &&
            timestamp > _lastStateRecievedTime)
        {
            _teleportIndex = latestTeleportIndex;
            _lastStateRecievedTime = timestamp;
            _lastReceivedPosition = stream.Read<Vector3>();
            _lastReceivedRotation = stream.Read<Quaternion>();
            _lastReceivedVelocity = stream.Read<Vector3>();
            _lastReceivedInputDirection = stream.Read<Vector3>();

            // The received values replace local ones outright, and FixedUpdate keeps simulating
            // from them until the next state arrives.
            transform.position = _lastReceivedPosition;
            transform.rotation = _lastReceivedRotation;
            _velocity = _lastReceivedVelocity;
            _inputDirection = _lastReceivedInputDirection;
        }
    }
}
