// Stands in for the Unity engine: the maths types the game computes with, in Unity's conventions
// (left-handed, y up, degrees; Euler turns about z, then x, then y), handed on to System.Numerics.
using System;
using N = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public float sqrMagnitude => x * x + y * y;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;
        /// <summary>
        /// Any index other than 0 or 1 reads and writes z, where Unity's indexer throws for
        /// anything outside 0 to 2.
        /// </summary>
        internal float this[int axis] { get => axis == 0 ? x : axis == 1 ? y : z; set { if (axis == 0) x = value; else if (axis == 1) y = value; else z = value; } }
        internal N.Vector3 N => new(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new(v.X, v.Y, v.Z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current; float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta || distance == 0 ? target : current + toTarget / distance * maxDistanceDelta;
        }
        /// <summary>
        /// Each axis is damped alone with no speed limit. Unity damps the vector as a whole and
        /// snaps to the target when a step would pass it, which never happens here.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            for (int axis = 0; axis < 3; axis++)
            {
                float velocity = currentVelocity[axis];
                current[axis] = Mathf.SmoothDamp(current[axis], target[axis], ref velocity, smoothTime, float.PositiveInfinity, Time.deltaTime);
                currentVelocity[axis] = velocity;
            }
            return current;
        }
    }

    public struct Quaternion
    {
        internal N.Quaternion q;
        Quaternion(N.Quaternion q) { this.q = q; }
        const float Rad = MathF.PI / 180;
        public static Quaternion identity => new(N.Quaternion.Identity);
        public static Quaternion Euler(float x, float y, float z) => new(N.Quaternion.CreateFromYawPitchRoll(y * Rad, x * Rad, z * Rad));
        internal static Quaternion Inverse(Quaternion r) => new(N.Quaternion.Inverse(r.q));
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => new(N.Quaternion.Slerp(a.q, b.q, Mathf.Clamp01(t)));
        /// <summary>The rotation whose z axis points along forward, with y as close to world up as it can be.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            N.Vector3 z = N.Vector3.Normalize(forward.N), x = N.Vector3.Cross(N.Vector3.UnitY, z);
            x = x.LengthSquared() < 1e-10f ? N.Vector3.UnitX : N.Vector3.Normalize(x);
            N.Vector3 y = N.Vector3.Cross(z, x);
            return new(N.Quaternion.Normalize(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1))));
        }
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => Vector3.From(N.Vector3.Transform(v.N, r.q));
    }

    public struct Matrix4x4
    {
        internal N.Matrix4x4 m;
        public static Matrix4x4 Scale(Vector3 v) => new() { m = N.Matrix4x4.CreateScale(v.N) };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float f) => MathF.Abs(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Exp(float f) => MathF.Exp(f);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0, 1);
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        /// <summary>A critically damped spring toward target with rate 2 / smoothTime, solved exactly over deltaTime;
        /// the velocity it leaves is held within maxSpeed.</summary>
        internal static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            // Unity approximates the exponential with a polynomial, clamps the offset to maxSpeed
            // times smoothTime and snaps to the target on overshoot. This stub uses Exp, does not
            // clamp the offset and does not snap.
            float rate = 2 / Max(.0001f, smoothTime), offset = current - target, drive = velocity + rate * offset, decay = Exp(-rate * deltaTime);
            velocity = Clamp((velocity - rate * drive * deltaTime) * decay, -maxSpeed, maxSpeed);
            return target + (offset + drive * deltaTime) * decay;
        }
        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            float delta = ((target - current) % 360 + 540) % 360 - 180;
            return SmoothDamp(current, current + delta, ref currentVelocity, smoothTime, maxSpeed, deltaTime);
        }
    }
}
