// Stand-in for UnityEngine.CharacterController (engine): an upright box that moves, slides, steps and reports contacts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
        /// <summary>
        /// Unity also names CollidedSides and CollidedBelow as aliases of Sides and Below, but only
        /// this alias exists here.
        /// </summary>
        CollidedAbove = 2
    }

    // Serialized: "center", "radius", "height", "stepOffset" (plus Collider's "enabled", "isTrigger").
    public class CharacterController : Collider
    {
        const float Gap = 1e-4f;

        /// <summary>
        /// Unity's controller also has slopeLimit, skinWidth, minMoveDistance, velocity and
        /// SimpleMove, but none exist here, so Move never limits how steep a climb is.
        /// </summary>
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public float stepOffset { get; set; } = 0.3f;

        static readonly List<Bounds> _obstacles = new List<Bounds>();

        public bool isGrounded { get; private set; }

        internal override void LocalBox(out Vector3 center, out Vector3 size)
        {
            center = this.center;
            size = new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f);
        }

        // The capsule stays upright whatever the rotation; radius scales with the wider horizontal axis.
        internal override Bounds WorldBox()
        {
            Vector3 scale = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            float h = Mathf.Max(height * Mathf.Abs(scale.y), r * 2f);
            return new Bounds(transform.TransformPoint(center), new Vector3(r * 2f, h, r * 2f));
        }

        // Leaves shallow overlaps, then moves up, across (x, then z, stepping onto ledges up to stepOffset) and down.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!IsLive)
            {
                return CollisionFlags.None;
            }

            // Unlike Unity, Move sends no OnControllerColliderHit message to the controller's
            // scripts for the obstacles it touches.
            Physics.CollectObstacles(this, _obstacles);
            Bounds start = bounds, box = start;
            CollisionFlags flags = CollisionFlags.None;
            foreach (Bounds o in _obstacles)
            {
                flags |= Depenetrate(ref box, o);
            }

            if (motion.y > 0f && Sweep(ref box, 1, motion.y) < motion.y - Gap)
            {
                flags |= CollisionFlags.Above;
            }

            // Horizontal motion is swept along x and then along z as two separate steps, not along
            // the motion's direction as Unity's sliding capsule does, so a blocked diagonal move
            // can stop in a different place.
            if (motion.x != 0f || motion.z != 0f)
            {
                Bounds flat = box;
                bool blocked = SweepAcross(ref flat, motion);
                if (blocked && stepOffset > 0f)
                {
                    Bounds raised = box;
                    float rise = Sweep(ref raised, 1, stepOffset);
                    bool raisedBlocked = SweepAcross(ref raised, motion);
                    Sweep(ref raised, 1, -rise);
                    if (Across(raised, box) > Across(flat, box) + Gap)
                    {
                        flat = raised;
                        blocked = raisedBlocked;
                    }
                }

                box = flat;
                if (blocked)
                {
                    flags |= CollisionFlags.Sides;
                }
            }

            if (motion.y < 0f && Sweep(ref box, 1, motion.y) > motion.y + Gap)
            {
                flags |= CollisionFlags.Below;
            }

            Vector3 moved = box.center - start.center;
            transform.position += moved;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        // Pushes the box out of a shallow overlap (up to its radius) along the shortest way; deeper ones are left alone.
        static CollisionFlags Depenetrate(ref Bounds box, Bounds o)
        {
            float best = box.extents.x;
            int axis = -1;
            float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float up = Physics.At(o.max, i) - Physics.At(box.min, i), down = Physics.At(box.max, i) - Physics.At(o.min, i);
                if (up <= Gap || down <= Gap)
                {
                    return CollisionFlags.None;
                }

                if (Mathf.Min(up, down) < best)
                {
                    best = Mathf.Min(up, down);
                    axis = i;
                    sign = up < down ? 1f : -1f;
                }
            }

            if (axis < 0)
            {
                return CollisionFlags.None;
            }

            box.center += Physics.Axis(axis) * (best * sign);
            return axis != 1 ? CollisionFlags.Sides : sign > 0f ? CollisionFlags.Below : CollisionFlags.Above;
        }

        static float Across(Bounds a, Bounds b)
        {
            Vector3 d = a.center - b.center;
            return new Vector2(d.x, d.z).magnitude;
        }

        bool SweepAcross(ref Bounds box, Vector3 motion)
        {
            bool blocked = Mathf.Abs(Sweep(ref box, 0, motion.x)) < Mathf.Abs(motion.x) - Gap;
            return Mathf.Abs(Sweep(ref box, 2, motion.z)) < Mathf.Abs(motion.z) - Gap || blocked;
        }

        // Moves the box along one axis until it touches an obstacle ahead; boxes it already overlaps do not stop it.
        float Sweep(ref Bounds box, int axis, float amount)
        {
            if (amount == 0f)
            {
                return 0f;
            }

            float allowed = Mathf.Abs(amount);
            Vector3 min = box.min, max = box.max;
            foreach (Bounds o in _obstacles)
            {
                Vector3 oMin = o.min, oMax = o.max;
                bool beside = true;
                for (int j = 0; j < 3 && beside; j++)
                {
                    beside = j == axis || Physics.At(min, j) < Physics.At(oMax, j) - Gap && Physics.At(max, j) > Physics.At(oMin, j) + Gap;
                }

                if (!beside)
                {
                    continue;
                }

                float gap = amount > 0f
                    ? Physics.At(oMin, axis) - Physics.At(max, axis)
                    : Physics.At(min, axis) - Physics.At(oMax, axis);
                if (gap >= -Gap)
                {
                    allowed = Mathf.Min(allowed, Mathf.Max(0f, gap));
                }
            }

            float moved = amount > 0f ? allowed : -allowed;
            box.center += Physics.Axis(axis) * moved;
            return moved;
        }
    }
}
