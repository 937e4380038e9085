// Stand-in for UnityEngine.Matrix4x4 (column-major fields; LookAt is camera-to-world as in the engine).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix4x4 : IEquatable<Matrix4x4>, IFormattable
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
        {
            m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
            m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
            m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
            m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
        }

        public unsafe float this[int index]
        {
            get
            {
                if ((uint)index >= 16u) throw new IndexOutOfRangeException("Invalid matrix index!");
                fixed (float* p = &m00) return p[index];
            }
            set
            {
                if ((uint)index >= 16u) throw new IndexOutOfRangeException("Invalid matrix index!");
                fixed (float* p = &m00) p[index] = value;
            }
        }

        public float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };
        public Vector4 GetColumn(int index) => new Vector4(this[0, index], this[1, index], this[2, index], this[3, index]);
        public Vector4 GetRow(int index) => new Vector4(this[index, 0], this[index, 1], this[index, 2], this[index, 3]);

        public Vector3 GetPosition() => new Vector3(m03, m13, m23);

        public Quaternion rotation
        {
            get { return Quaternion.LookRotation(GetColumn(2), GetColumn(1)); }
        }

        public Vector3 lossyScale => new Vector3(((Vector3)GetColumn(0)).magnitude, ((Vector3)GetColumn(1)).magnitude,
            ((Vector3)GetColumn(2)).magnitude);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
            float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            Matrix4x4 m;
            m.m00 = (1f - (yy + zz)) * s.x; m.m10 = (xy + wz) * s.x; m.m20 = (xz - wy) * s.x; m.m30 = 0f;
            m.m01 = (xy - wz) * s.y; m.m11 = (1f - (xx + zz)) * s.y; m.m21 = (yz + wx) * s.y; m.m31 = 0f;
            m.m02 = (xz + wy) * s.z; m.m12 = (yz - wx) * s.z; m.m22 = (1f - (xx + yy)) * s.z; m.m32 = 0f;
            m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z; m.m33 = 1f;
            return m;
        }

        /// <summary>OpenGL-style orthographic projection, as the engine builds it.</summary>
        public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
        {
            Matrix4x4 m = identity;
            m.m00 = 2f / (right - left);
            m.m11 = 2f / (top - bottom);
            m.m22 = -2f / (zFar - zNear);
            m.m03 = -(right + left) / (right - left);
            m.m13 = -(top + bottom) / (top - bottom);
            m.m23 = -(zFar + zNear) / (zFar - zNear);
            return m;
        }

        /// <summary>Transform of an object at <paramref name="from"/> whose +Z looks at <paramref name="to"/> (camera-to-world).</summary>
        public static Matrix4x4 LookAt(Vector3 from, Vector3 to, Vector3 up)
        {
            Vector3 z = (to - from).normalized;
            Vector3 x = Vector3.Cross(up, z).normalized;
            if (z.sqrMagnitude == 0f || x.sqrMagnitude == 0f)
                return TRS(from, Quaternion.LookRotation(to - from, up), Vector3.one);
            return new Matrix4x4(x, Vector3.Cross(z, x), z, new Vector4(from.x, from.y, from.z, 1f));
        }

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            Matrix4x4 res = zero;
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    res[r, c] = lhs[r, 0] * rhs[0, c] + lhs[r, 1] * rhs[1, c] + lhs[r, 2] * rhs[2, c] + lhs[r, 3] * rhs[3, c];
            return res;
        }

        public static Vector4 operator *(Matrix4x4 lhs, Vector4 v)
        {
            return new Vector4(
                lhs.m00 * v.x + lhs.m01 * v.y + lhs.m02 * v.z + lhs.m03 * v.w,
                lhs.m10 * v.x + lhs.m11 * v.y + lhs.m12 * v.z + lhs.m13 * v.w,
                lhs.m20 * v.x + lhs.m21 * v.y + lhs.m22 * v.z + lhs.m23 * v.w,
                lhs.m30 * v.x + lhs.m31 * v.y + lhs.m32 * v.z + lhs.m33 * v.w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        public Vector3 MultiplyVector(Vector3 v)
        {
            return new Vector3(
                m00 * v.x + m01 * v.y + m02 * v.z,
                m10 * v.x + m11 * v.y + m12 * v.z,
                m20 * v.x + m21 * v.y + m22 * v.z);
        }

        public Matrix4x4 transpose
        {
            get
            {
                Matrix4x4 t = zero;
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < 4; c++)
                        t[r, c] = this[c, r];
                return t;
            }
        }

        /// <summary>Inverse by Gauss-Jordan in double precision; a singular matrix gives the zero matrix.</summary>
        public Matrix4x4 inverse => GaussJordan(this, out Matrix4x4 inv) == 0 ? zero : inv;

        public float determinant => (float)GaussJordan(this, out _);

        // Reduces [m | I] to [I | m^-1] with partial pivoting; returns the determinant (0 when singular).
        private static double GaussJordan(Matrix4x4 m, out Matrix4x4 inv)
        {
            inv = zero;
            double[,] a = new double[4, 8];
            double det = 1;
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                    a[r, c] = m[r, c];
                a[r, r + 4] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int pivot = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[pivot, c]))
                        pivot = r;
                }
                if (a[pivot, c] == 0)
                    return 0;
                if (pivot != c)
                {
                    det = -det;
                    for (int k = 0; k < 8; k++)
                        (a[c, k], a[pivot, k]) = (a[pivot, k], a[c, k]);
                }
                double d = a[c, c];
                det *= d;
                for (int k = 0; k < 8; k++)
                    a[c, k] /= d;
                for (int r = 0; r < 4; r++)
                {
                    double f = a[r, c];
                    for (int k = 0; r != c && k < 8; k++)
                        a[r, k] -= f * a[c, k];
                }
            }
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++)
                    inv[r, c] = (float)a[r, c + 4];
            return det;
        }

        public static Matrix4x4 Inverse(Matrix4x4 m) => m.inverse;

        public static bool operator ==(Matrix4x4 lhs, Matrix4x4 rhs)
        {
            return lhs.GetColumn(0) == rhs.GetColumn(0) && lhs.GetColumn(1) == rhs.GetColumn(1)
                && lhs.GetColumn(2) == rhs.GetColumn(2) && lhs.GetColumn(3) == rhs.GetColumn(3);
        }

        public static bool operator !=(Matrix4x4 lhs, Matrix4x4 rhs) => !(lhs == rhs);
        public override bool Equals(object other) => other is Matrix4x4 m && Equals(m);

        public bool Equals(Matrix4x4 other)
        {
            return GetColumn(0).Equals(other.GetColumn(0)) && GetColumn(1).Equals(other.GetColumn(1))
                && GetColumn(2).Equals(other.GetColumn(2)) && GetColumn(3).Equals(other.GetColumn(3));
        }

        public override int GetHashCode() => GetColumn(0).GetHashCode() ^ (GetColumn(1).GetHashCode() << 2)
            ^ (GetColumn(2).GetHashCode() >> 2) ^ (GetColumn(3).GetHashCode() >> 1);

        public override string ToString() => ToString(null, null);
        public string ToString(string format) => ToString(format, null);

        public string ToString(string format, IFormatProvider provider)
        {
            var sb = new System.Text.StringBuilder();
            for (int r = 0; r < 4; r++)
                sb.Append(MathFormat.Join(format, "F5", provider, this[r, 0], this[r, 1], this[r, 2], this[r, 3]).Replace(", ", "\t")).Append('\n');
            return sb.ToString();
        }
    }
}
