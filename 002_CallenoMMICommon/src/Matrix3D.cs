/*
 * A 3×3 matrix of doubles stored as nine fields named M{row}{col}. It can be built from three
 * column vectors and supports transpose, matrix product and determinant.
 */
using Calleno.MMICommon.Tools;

namespace Calleno.MMICommon
{
    /// <summary>
    /// 旋轉矩陣
    /// </summary>
    public struct Matrix3D
    {
        public double M11, M12, M13;
        public double M21, M22, M23;
        public double M31, M32, M33;
        /// <summary>
        /// Each vector becomes a column: VecX fills M11, M21 and M31, so the matrix maps the unit X
        /// axis onto VecX.
        /// </summary>
        public Matrix3D(Vector3D VecX, Vector3D VecY, Vector3D VecZ)
        {
            this.M11 = VecX.X; this.M12 = VecY.X; this.M13 = VecZ.X;
            this.M21 = VecX.Y; this.M22 = VecY.Y; this.M23 = VecZ.Y;
            this.M31 = VecX.Z; this.M32 = VecY.Z; this.M33 = VecZ.Z;
        }
        public Matrix3D(double A11, double A12, double A13, double A21, double A22, double A23, double A31, double A32, double A33)
        {
            this.M11 = A11; this.M12 = A12; this.M13 = A13;
            this.M21 = A21; this.M22 = A22; this.M23 = A23;
            this.M31 = A31; this.M32 = A32; this.M33 = A33;
        }
        /// <summary>
        /// For an orthonormal rotation matrix the transpose is also its inverse.
        /// </summary>
        public Matrix3D Transpose()
        {
            Matrix3D R;
            R.M11 = this.M11; R.M12 = this.M21; R.M13 = this.M31;
            R.M21 = this.M12; R.M22 = this.M22; R.M23 = this.M32;
            R.M31 = this.M13; R.M32 = this.M23; R.M33 = this.M33;
            return R;
        }
        /// <summary>
        /// Row-by-column product; with column vectors, A * B applies B first, so operand order
        /// matters.
        /// </summary>
        public static Matrix3D operator * (Matrix3D A, Matrix3D B) 
        {
            Matrix3D R;
            R.M11 = A.M11 * B.M11 + A.M12 * B.M21 + A.M13 * B.M31; R.M12 = A.M11 * B.M12 + A.M12 * B.M22 + A.M13 * B.M32; R.M13 = A.M11 * B.M13 + A.M12 * B.M23 + A.M13 * B.M33;
            R.M21 = A.M21 * B.M11 + A.M22 * B.M21 + A.M23 * B.M31; R.M22 = A.M21 * B.M12 + A.M22 * B.M22 + A.M23 * B.M32; R.M23 = A.M21 * B.M13 + A.M22 * B.M23 + A.M23 * B.M33;
            R.M31 = A.M31 * B.M11 + A.M32 * B.M21 + A.M33 * B.M31; R.M32 = A.M31 * B.M12 + A.M32 * B.M22 + A.M33 * B.M32; R.M33 = A.M31 * B.M13 + A.M32 * B.M23 + A.M33 * B.M33;
            return R;
        }
        /// <summary>
        /// Expansion by the rule of Sarrus: the identity gives 1, and a negative value means the
        /// columns form a left-handed set.
        /// </summary>
        public double Det
        {
            get
            {
                return this.M11 * this.M22 * this.M33 + this.M12 * this.M23 * this.M31 + this.M13 * this.M21 * this.M32 - this.M11 * this.M23 * this.M32 - this.M12 * this.M21 * this.M33 - this.M13 * this.M22 * this.M31;
            }
        }
    }
}
