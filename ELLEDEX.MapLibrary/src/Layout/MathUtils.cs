/*
 * Extension helpers for WPF Vector, Point and Rect geometry: rotating by degrees with a Matrix,
 * building vectors from an angle and a length, measuring angles against the x axis in [0,360), and
 * taking rectangle centers and corners. The Point overloads treat a point as a vector from the
 * origin, so the angle-based and offset-based methods rely on the same rotation code.
 */
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// Vector 和 Point 用到
    /// </summary>
    internal static class MathUtils
    {
        #region Vector
        #region angle
        /// <summary>
        /// v 旋转angle度
        /// </summary>
        /// <param name="v"></param>
        /// <param name="angle">[0,360]</param>
        /// <returns></returns>
        public static Vector Rotate(this Vector v, double angle)
        {
            // Matrix.Rotate takes degrees; because WPF's y axis points down, positive angles turn
            // clockwise on screen. Example: (100,0) rotated by 90 gives about (0,100).
            Matrix rotateMatrix = Matrix.Identity;
            rotateMatrix.Rotate(angle);
            return rotateMatrix.Transform(v);
        }

        /// <summary>
        /// 将angle转换为向量（长度为1）
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Vector AngleNormalize(double angle)
        {
            return AngleLength(angle, 1);
        }

        /// <summary>
        /// 将angle和length转换为向量
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Vector AngleLength(double angle, double length)
        {
            // Rotating (length,0) places the vector at angle degrees from the x axis; a length of
            // 0 yields a zero vector.
            return new Vector(length, 0).Rotate(angle);
        }

        /// <summary>
        /// 将v加上angle和length组成的向量
        /// </summary>
        /// <param name="v"></param>
        /// <param name="angle"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Vector AddRotate(this Vector v, double angle, double length)
        {
            var vr = AngleLength(angle, length);
            // Offsets v by length along the direction given by angle.
            return Vector.Add(v, vr);
        }

        /// <summary>
        /// v1到v2的角度
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns>[0,360]</returns>
        public static double Angle(this Vector v1, Vector v2)
        {
            // AngleBetween returns degrees in (-180,180]; negative values are shifted by 360 so
            // the result falls in [0,360). Example: -90 becomes 270.
            double a = Vector.AngleBetween(v1, v2);
            if (a < 0)
                a += 360;
            return a;
        }

        /// <summary>
        /// v和(1,0)的角度
        /// </summary>
        /// <param name="v"></param>
        /// <returns>[0,360]</returns>
        public static double Angle(this Vector v)
        {
            // Measured from (1,0), so (0,1) gives 90 and (0,-1) gives 270.
            double a = Vector.AngleBetween(new Vector(1, 0), v);
            if (a < 0)
                a += 360;
            return a;
        }
        #endregion
        #endregion

        #region Point
        #region angle
        /// <summary>
        /// v 旋转 angle度
        /// </summary>
        /// <param name="v"></param>
        /// <param name="angle">[0,360]</param>
        /// <returns></returns>
        public static Point Rotate(this Point v, double angle)
        {
            Matrix rotateMatrix = Matrix.Identity;
            rotateMatrix.Rotate(angle);
            // The matrix has no translation, so the point rotates about the origin.
            return rotateMatrix.Transform(v);
        }
        #endregion
        /// <summary>
        /// v1和v2之间的距离
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static double Distance(this Point v1, Point v2)
        {
            // Returns the Euclidean length of the difference vector.
            return (v1 - v2).Length;
        }
        /// <summary>
        /// v1和v2中点
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns></returns>
        public static Point Middle(this Point v1, Point v2)
        {
            return new Point((v1.X + v2.X) / 2, (v1.Y + v2.Y) / 2);
        }

        public static Point Add(this Point v1, Point v2)
        {
            return new Point(v1.X + v2.X, v1.Y + v2.Y);
        }

        /// <summary>
        /// 将v1和v2求角度，旋转出一个向量，再和v1相加
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point Add(this Point v1, Point v2, double length)
        {
            // Uses the direction of v1−v2, so the offset points away from v2. Example: v1 (0,0),
            // v2 (10,0) and length 5 give angle 180 and a result of about (-5,0).
            var vr = PointLength(v1.Angle(v2), length);
            return new Point(v1.X + vr.X, v1.Y + vr.Y);
        }

        /// <summary>
        /// 将angle转换为向量（长度为1）
        /// </summary>
        /// <param name="angle"></param>
        /// <returns></returns>
        public static Point PointNormalize(double angle)
        {
            return PointLength(angle, 1);
        }

        /// <summary>
        /// 将angle和length转换为向量
        /// </summary>
        /// <param name="angle"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point PointLength(double angle, double length)
        {
            // Works like AngleLength but returns a Point, ready to be added to coordinates.
            return new Point(length, 0).Rotate(angle);
        }

        /// <summary>
        /// 将v加上angle和length组成的向量
        /// </summary>
        /// <param name="v"></param>
        /// <param name="angle"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Point AddRotate(this Point v, double angle, double length)
        {
            var vr = PointLength(angle, length);
            return new Point(v.X + vr.X, v.Y + vr.Y);
        }

        /// <summary>
        /// v1到v2的角度
        /// </summary>
        /// <param name="v1"></param>
        /// <param name="v2"></param>
        /// <returns>[0,360]</returns>
        public static double Angle(this Point v1, Point v2)
        {
            // Gives the angle of the vector v1−v2 against the x axis, that is, the direction from
            // v2 toward v1. Example: v1 (0,10) and v2 (0,0) give 90.
            return (v1 - v2).Angle();
        }

        /// <summary>
        /// v和(1,0)的角度
        /// </summary>
        /// <param name="v"></param>
        /// <returns>[0,360]</returns>
        public static double Angle(this Point v)
        {
            // Treats the point as a vector from the origin.
            return new Vector(v.X, v.Y).Angle();
        }

        #region Rect
        /// <summary>
        /// 矩形的中点
        /// </summary>
        /// <param name="rc"></param>
        /// <returns></returns>
        public static Point Center(this Rect rc)
        {
            // Computed directly, without going through MindBaseNode.MakePoint as
            // LinePointUtils.Center does.
            return new Point(rc.X + rc.Width / 2, rc.Y + rc.Height / 2);
        }
        public static Point LeftTop(this Rect rc)
        {
            return new Point(rc.Left, rc.Top);
        }
        public static Point LeftBottom(this Rect rc)
        {
            return new Point(rc.Left, rc.Bottom);
        }
        public static Point RightTop(this Rect rc)
        {
            return new Point(rc.Right, rc.Top);
        }
        public static Point RightBottom(this Rect rc)
        {
            return new Point(rc.Right, rc.Bottom);
        }
        #endregion
        #endregion
        /// <summary>
        /// Runs Rotate and AngleLength at 30, 45, 60, 90 and 180 degrees on a length-100 vector,
        /// then AddRotate and Angle on the point (100,100).
        /// </summary>
        public static void test()
        {
            #region Vector测试
            {
                double length = 100;
                Vector v = new Vector(length, 0);
                double angle = 30;
                v.Rotate(angle);
                AngleLength(angle, length);
                angle = 45;
                v.Rotate(angle);
                AngleLength(angle, length);
                angle = 60;
                v.Rotate(angle);
                AngleLength(angle, length);
                angle = 90;
                v.Rotate(angle);
                AngleLength(angle, length);
                angle = 180;
                v.Rotate(angle);
                AngleLength(angle, length);
                var p2 = new Point(100, 100);
                AddRotate(p2, 45, 100);
                angle = Angle(p2);
            }
            #endregion
        }
    }
}
