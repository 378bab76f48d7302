// Stand-in for the Unity engine (UnityEngine): 2D physics components. Nothing is simulated; the components keep
// their values, and collisions reach the game only as messages sent with SendMessage by a test or a driver.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The components store what is set on them; only AddForce changes velocity, and the box and
    /// circle colliders answer OverlapPoint from the transform's position and lossy scale, with the
    /// offset scaled per axis.
    /// </summary>
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }
    public enum EffectorForceMode2D { Constant, InverseLinear, InverseSquared }

    public sealed class Rigidbody2D : Component
    {
        Vector2 m_velocity;
        bool m_isKinematic, m_freezeRotation;
        float m_gravityScale = 1, m_mass = 1;
        RigidbodyInterpolation2D m_interpolation;

        public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; } }
        public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }
        public float gravityScale { get { return m_gravityScale; } set { m_gravityScale = value; } }
        public float mass { get { return m_mass; } set { m_mass = value; } }
        public bool freezeRotation { get { return m_freezeRotation; } set { m_freezeRotation = value; } }
        public RigidbodyInterpolation2D interpolation { get { return m_interpolation; } set { m_interpolation = value; } }

        /// Applied as an impulse over one fixed step: velocity += force / mass * fixedDeltaTime.
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            m_velocity += force * ((mode == ForceMode2D.Force ? Time.fixedDeltaTime : 1) / m_mass);
        }
    }

    public class Collider2D : Behaviour
    {
        bool m_isTrigger;
        public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }

        /// Whether the world point lies inside the collider (box and circle; others never).
        public bool OverlapPoint(Vector2 point) { return Contains(point); }

        internal virtual bool Contains(Vector2 point) { return false; }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        Vector2 m_size = Vector2.one, m_offset;
        public Vector2 size { get { return m_size; } set { m_size = value; } }
        public Vector2 offset { get { return m_offset; } set { m_offset = value; } }

        /// <summary>
        /// Rotation is ignored, so the box stays axis-aligned, unlike Unity, which tests the point
        /// against the rotated box.
        /// </summary>
        internal override bool Contains(Vector2 point)
        {
            var scale = transform.lossyScale;
            var center = (Vector2)transform.position + new Vector2(m_offset.x * scale.x, m_offset.y * scale.y);
            return Math.Abs(point.x - center.x) <= Math.Abs(m_size.x * scale.x) / 2
                && Math.Abs(point.y - center.y) <= Math.Abs(m_size.y * scale.y) / 2;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        float m_radius = 0.5f;
        Vector2 m_offset;
        public float radius { get { return m_radius; } set { m_radius = value; } }
        public Vector2 offset { get { return m_offset; } set { m_offset = value; } }

        internal override bool Contains(Vector2 point)
        {
            var scale = transform.lossyScale;
            float r = m_radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
            var center = (Vector2)transform.position + new Vector2(m_offset.x * scale.x, m_offset.y * scale.y);
            return (point - center).sqrMagnitude <= r * r;
        }
    }

    public sealed class PolygonCollider2D : Collider2D { }

    public class Effector2D : Behaviour { }

    public sealed class PointEffector2D : Effector2D
    {
        float m_forceMagnitude;
        EffectorForceMode2D m_forceMode;
        public float forceMagnitude { get { return m_forceMagnitude; } set { m_forceMagnitude = value; } }
        public EffectorForceMode2D forceMode { get { return m_forceMode; } set { m_forceMode = value; } }
    }

    public struct ContactPoint2D
    {
        public Vector2 point { get; set; }
    }

    /// Made by whoever plays the physics' part and sent as the OnCollisionEnter2D/Exit2D message argument.
    public class Collision2D
    {
        public Collider2D collider { get; set; }
        public ContactPoint2D[] contacts { get; set; } = new ContactPoint2D[0];
    }
}
