// Stand-in for the PlayStation Mobile host: Sce.PlayStation.Core maths types and
// Sce.PlayStation.Core.Environment. Headless; the values only feed shader uniforms, which draw nothing.
using System;

namespace Sce.PlayStation.Core
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }
    }

    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public struct Vector4
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }
    }

    /// <summary>
    /// Column-major 4x4 matrix: Mcr is column c, row r, so M41..M43 hold the translation.
    /// </summary>
    public struct Matrix4
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static readonly Matrix4 Identity = new Matrix4 { M11 = 1.0f, M22 = 1.0f, M33 = 1.0f, M44 = 1.0f };

        /// <summary>Orthographic projection mapping the box onto -1..1 on every axis.</summary>
        public static Matrix4 Ortho(float left, float right, float bottom, float top, float near, float far)
        {
            Matrix4 m = new Matrix4();
            m.M11 = 2.0f / (right - left);
            m.M22 = 2.0f / (top - bottom);
            m.M33 = -2.0f / (far - near);
            m.M41 = -(right + left) / (right - left);
            m.M42 = -(top + bottom) / (top - bottom);
            m.M43 = -(far + near) / (far - near);
            m.M44 = 1.0f;
            return m;
        }
    }
}

namespace Sce.PlayStation.Core.Environment
{
    public static class SystemEvents
    {
        /// <summary>Stand-in only: a test's hand-over point, called once per frame by CheckEvents.</summary>
        public static Action FrameHook;

        public static void CheckEvents()
        {
            Action hook = FrameHook;
            if (hook != null)
                hook();
        }
    }
}
