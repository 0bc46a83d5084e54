/*
 * MonoBehaviour that owns one character's movement parts, which it receives in Initialize. Each
 * frame it runs them in a fixed order: the pre-movement hook (jumper), gravity, the motor move, a
 * ceiling check, then body rotation. Update does nothing until Initialize has run. PrepareDay
 * applies each day's rules: speed multiplier, jump and axe permission, crawling, and eye and
 * capsule height scaled from standing values saved in Initialize. It also resets velocities and
 * optionally teleports to a spawn point.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Infrastructure.DI;
using _Project.Develop.Runtime.Utilities.FoundationUnity.Lifecycle;
using UnityEngine;
using _Project.Develop.Runtime.Configs.Gameplay;

namespace _Project.Develop.Runtime.Gameplay.Characters.Core
{
    public class Character : MonoDestroyable, IDirectionalMover, ITransformPosition, ITransform, IMovable,
        IRotatable, ICharacterJumper
    {
        /// <summary>
        /// Added to the scaled eye height only when not crawling.
        /// </summary>
        [SerializeField, Min(0f)] private float _standingEyeOffset = 0.18f;
        [SerializeField] private Transform _eyesPoint;
        [SerializeField] private Transform _carryGrip;
        private CharacterMotor _motor;
        private IMover _mover;
        private IRotator _bodyRotator;
        private CharacterGravity _characterGravity;
        private bool _isInitialized;
        private float _dayMoveMultiplier = 1f;
        private bool _canJumpForDay = true;
        private Vector3 _standingEyesPosition;
        private float _standingCapsuleHeight;
        private float _standingStepOffset;
        private Vector3 _standingCapsuleCenter;
        private CharacterJumper _characterJumper;
        public Transform EyesPoint => _eyesPoint;
        public Transform CarryGrip => _carryGrip;
        public Transform BodyTransform => transform;
        public Vector3 Position => transform.position;
        public Vector3 CurrentVelocity => _motor.CurrentVelocity;
        public Quaternion CurrentRotation => transform.rotation;
        /// <summary>
        /// Returns the character itself rather than the raw jumper, so the day's jump permission
        /// still applies. Returns null when no jumper was built.
        /// </summary>
        public ICharacterJumper JumpAbility => _characterJumper == null ? null : this;
        internal bool IsCrawling { get; private set; }
        internal DayConfig CrawlConfig { get; private set; }

        public virtual void Initialize(CharacterMotor motor, IMover mover,
            CharacterGravity characterGravity, IRotator bodyRotator, CharacterJumper characterJumper)
        {
            _motor = motor;
            _mover = mover;
            _characterGravity = characterGravity;
            _bodyRotator = bodyRotator;
            _characterJumper = characterJumper;
            // Standing eye position and capsule values are saved once here and used as the base
            // for every PrepareDay. Repeated days therefore never compound, but PrepareDay must
            // come after Initialize.
            if (_eyesPoint != null) _standingEyesPosition = _eyesPoint.localPosition;
            var controller = GetComponent<CharacterController>();
            _standingCapsuleHeight = controller.height;
            _standingStepOffset = controller.stepOffset;
            _standingCapsuleCenter = controller.center;
            _isInitialized = true;

            // Children are initialized only after all fields are set and _isInitialized is true,
            // so they can use the character safely.
            foreach (var child in GetComponentsInChildren<IInitializable>())
                child.Initialize();
        }

        public void SetMoveDirection(Vector3 direction)
        {
            // While crawling, direction input is ignored. Crawl motion goes through
            // SetCrawlVelocity instead.
            if (!IsCrawling) _mover.Move(direction * _dayMoveMultiplier);
        }

        internal void SetCrawlVelocity(Vector3 velocity)
        {
            if (IsCrawling) _motor.SetHorizontalVelocity(velocity);
        }

        public void SetRotateDirection(Vector3 direction)
        {
            _bodyRotator.SetRotateDirection(direction);
        }

        public void Jump()
        {
            // Jumping needs both the day permission and a jumper. With jumping disabled in config,
            // the jumper is null and nothing happens.
            if (_canJumpForDay) _characterJumper?.Jump();
        }

        internal void PrepareDay(Transform spawn, float moveMultiplier, float eyesHeightMultiplier,
            bool canJump, bool canUseAxe, bool crawl, DayConfig crawlConfig)
        {
            IsCrawling = crawl;
            CrawlConfig = crawlConfig;
            _dayMoveMultiplier = moveMultiplier;
            _canJumpForDay = canJump;

            if (TryGetComponent(out Items.CarrySlot carrySlot))
            {
                carrySlot.CanCarryAxe = canUseAxe;
                carrySlot.SetGripHeight(eyesHeightMultiplier);
            }

            if (_eyesPoint != null)
            {
                Vector3 position = _standingEyesPosition;
                // Example: standing eye y 1.6 and multiplier 0.5 give 0.8 + 0.18 = 0.98 when
                // standing, and 0.8 when crawling.
                position.y = position.y * eyesHeightMultiplier + (crawl ? 0f : _standingEyeOffset);
                _eyesPoint.localPosition = position;
            }
            // Velocities and the jumper are reset so no momentum or pending jump carries over from
            // the previous day.
            _motor.SetHorizontalVelocity(Vector3.zero);
            _characterGravity.SetVerticalVelocity(0f);
            _characterJumper?.Reset();
            var controller = GetComponent<CharacterController>();
            // The CharacterController is disabled while resizing and teleporting, so its own
            // collision handling does not override the transform set below.
            controller.enabled = false;
            // Step offset is zeroed before the height changes, so the old offset is never checked
            // against the new, smaller capsule.
            controller.stepOffset = 0f;
            // Height never drops below the capsule diameter. Example: standing height 2, radius
            // 0.5, multiplier 0.3 gives 0.6, which is raised to 1.
            controller.height = Mathf.Max(controller.radius * 2f, _standingCapsuleHeight * eyesHeightMultiplier);
            controller.stepOffset = Mathf.Min(controller.height, crawl ? 0.15f : _standingStepOffset);
            // Center is shifted by half the height change, so the capsule bottom stays put.
            // Example: standing height 2 with center y 1, and new height 1, gives center y 0.5.
            // The bottom stays at 0.
            controller.center = _standingCapsuleCenter + Vector3.up * ((controller.height - _standingCapsuleHeight) * 0.5f);
            if (spawn != null) transform.SetPositionAndRotation(spawn.position, spawn.rotation);
            // Gives the body rotator the new facing, so it does not turn the character back toward
            // its old direction.
            _bodyRotator.SetRotateDirection(transform.forward);
            controller.enabled = true;
        }

        protected virtual void Update()
        {
            if (!_isInitialized)
            {
                return;
            }

            float deltaTime = Time.deltaTime;
            UpdateBeforeMovement(deltaTime);
            _characterGravity.Update(deltaTime);

            // Gravity is updated first, so the motor moves with this frame's vertical velocity.
            _motor.SetVerticalVelocity(_characterGravity.VerticalVelocity);
            CollisionFlags collisionFlags = _motor.Update(deltaTime);

            // Hitting a ceiling while rising clears the upward speed, so the character starts
            // falling at once instead of pressing into the ceiling.
            if ((collisionFlags & CollisionFlags.CollidedAbove) != 0 && _characterGravity.VerticalVelocity > 0f)
            {
                _characterGravity.SetVerticalVelocity(0f);
            }

            _bodyRotator.Update(deltaTime);
        }

        /// <summary>
        /// Virtual hook that runs before gravity and the motor each frame. The base version
        /// advances the jumper, so a jump affects this same frame's vertical velocity.
        /// </summary>
        protected virtual void UpdateBeforeMovement(float deltaTime)
        {
            _characterJumper?.Update(deltaTime);
        }
    }
}
