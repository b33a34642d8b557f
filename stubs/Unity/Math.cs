// Stand-in for Unity's vector and quaternion maths on System.Numerics, the camera and the physics
// raycast (the only collider is the game's ground, the plane y = 0).
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static readonly Vector3 forward = new Vector3(0, 0, 1);

        public float sqrMagnitude => x * x + y * y + z * z;

        public Vector3 normalized => From(N.Vector3.Normalize(V));

        internal N.Vector3 V => new N.Vector3(x, y, z);

        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.V + b.V);

        public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.V - b.V);

        public static Vector3 operator *(Vector3 a, float d) => From(a.V * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => From(N.Vector3.Lerp(a.V, b.V, Mathf.Clamp01(t)));

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var d = target - current;
            var m = MathF.Sqrt(d.sqrMagnitude);
            return m <= maxDistanceDelta || m == 0f ? target : current + d * (maxDistanceDelta / m);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        private N.Quaternion q;

        public static Quaternion identity => new Quaternion { q = N.Quaternion.Identity };

        // Unity's order: z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180f, x * MathF.PI / 180f, z * MathF.PI / 180f) };

        // The rotation that turns Vector3.forward to the given direction, with Vector3.up kept up.
        public static Quaternion LookRotation(Vector3 forward)
        {
            if (forward.sqrMagnitude < 1e-12f) return identity;
            var z = N.Vector3.Normalize(forward.V);
            var x = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, z));
            var y = N.Vector3.Cross(z, x);
            var m = new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1);
            return new Quaternion { q = N.Quaternion.CreateFromRotationMatrix(m) };
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) =>
            new Quaternion { q = N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)) };

        public static Vector3 operator *(Quaternion r, Vector3 v) => Vector3.From(N.Vector3.Transform(v.V, r.q));
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }

        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            // Only point is filled in; Unity's RaycastHit also reports distance, normal and the
            // collider that was hit.
            hit = default;
            float distance = -ray.origin.y / ray.direction.y;
            if (!(distance >= 0f) || float.IsInfinity(distance)) return false;
            hit.point = ray.origin + ray.direction * distance;
            return true;
        }
    }

    public class Camera : Behaviour
    {
        public bool orthographic;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f, fieldOfView = 60f;

        /// <summary>
        /// Unity's Camera.main gives the first enabled camera tagged MainCamera; this stub takes
        /// the first live Camera of any tag, enabled or not.
        /// </summary>
        public static Camera main => FindFirstObjectByType<Camera>();

        // Screen pixels from the bottom left; the vertical field of view spans the screen height.
        public Ray ScreenPointToRay(Vector2 point)
        {
            // The orthographic flag is ignored here: rays always fan out as from a perspective
            // camera, whereas Unity casts parallel rays for an orthographic one.
            float h = MathF.Tan(fieldOfView * MathF.PI / 360f), aspect = (float)Screen.width / Screen.height;
            var local = new Vector3((2f * point.x / Screen.width - 1f) * h * aspect, (2f * point.y / Screen.height - 1f) * h, 1f);
            var direction = transform.rotation * local;
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}

namespace UnityEngine.InputSystem
{
    // Set by the start from its typed commands.
    public class Mouse
    {
        public static Mouse current { get; set; }

        public Vector2Control position { get; } = new Vector2Control();

        public Vector2Control scroll { get; } = new Vector2Control();

        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }

    public class ButtonControl
    {
        public bool isPressed;
    }
}
