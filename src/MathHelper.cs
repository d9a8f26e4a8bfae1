/*
 * Static math helpers for angles in degrees, 2D geometry and a cubic Hermite curve. The 2D
 * routines serve the navigation mesh code, which maps Vector2 x/y onto the 3D x/z plane through
 * Vector2To3 and Vector3To2.
 */
using UnityEngine;

namespace CS
{
    public class MathHelper
    {
		public static float Sign(float f)
		{
			// Unlike Mathf.Sign, which gives 1 for zero, this returns 0 for zero.
			return f == 0f ? 0f : Mathf.Sign(f);
		}
		
		public static float MoveTowardsAngle(float current, float target, float delta)
		{
			float deltaAngle = target - current;
			// When the raw gap exceeds 180°, angles above 180 are moved into the negative range so
			// the step takes the short way. For example, current 350 and target 10 become -10 and
			// 10, a gap of 20.
			if (Mathf.Abs(deltaAngle) > 180f)
			{
				if (current > 180f)
					current -= 360f;

				if (target > 180f)
					target -= 360f;

				deltaAngle = target - current;
			}
			float sign = Sign(deltaAngle) * delta;
			float ret = current + sign;
			// Clamps an overshoot to the target. The result can come back in the shifted range,
			// for example -5 for current 350, target 10 and delta 5.
			if ((current < target && ret > target) || (current > target && ret < target))
			{
				ret = target;
			}

			return ret;
		}
		

        public static Vector3 Vector2To3(Vector2 v, float y = 0f)
        {
            return new Vector3(v.x, y, v.y);
        }

        public static Vector2 Vector3To2(Vector3 v)
        {
            return new Vector2(v.x, v.z);
        }

        public static bool Vector2Equal(Vector2 a, Vector2 b)
        {
            // Mathf.Approximately against zero tolerates only a tiny squared distance.
            return Mathf.Approximately((a - b).sqrMagnitude, 0f);
        }

        public static Vector2 Perpendicular(Vector2 v)
        {
            return new Vector2(-v.y, v.x);
        }

        public static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        public static float TriArea2(Vector2 a, Vector2 b, Vector2 c)
        {
            // This equals -Cross(b - a, c - a), so its sign tells on which side of a→b the point c
            // lies, in the opposite sense to Cross.
            return (c.x - a.x) * (b.y - a.y) - (b.x - a.x) * (c.y - a.y);
        }

        public static float Fit(Vector2 src, Vector2 dest)
        {
            // Gives the largest uniform scale that keeps src inside dest. For example, src (200,
            // 100) and dest (100, 100) give min(0.5, 1) = 0.5.
            return Mathf.Min(dest.x / src.x, dest.y / src.y);
        }

        public static bool PointInTri2D(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            // Only take "enter" into consideration, exception is on boundary
            // "leave" cases will be detected by other triangles.
            Vector2 v0, v1;
            float[] values = new float[3];
            bool[] zeros = new bool[3];
            v0 = b - a; v1 = p - a;
            values[0] = Cross(v0, v1);
            zeros[0] = Mathf.Approximately(values[0], 0f);
            v0 = c - b; v1 = p - b;
            values[1] = Cross(v0, v1);
            zeros[1] = Mathf.Approximately(values[1], 0f);
            // Each value is the cross product of an edge with the point, and any two non-zero
            // values with opposite signs mean the point is outside. A near-zero value agrees with
            // either sign, so points on an edge count as inside.
            if (!zeros[0] && !zeros[1] && Sign(values[0]) != Sign(values[1])) return false;
            v0 = a - c; v1 = p - c;
            values[2] = Cross(v0, v1);
            zeros[2] = Mathf.Approximately(values[2], 0f);
            if (!zeros[0] && !zeros[2] && Sign(values[0]) != Sign(values[2]) || !zeros[1] && !zeros[2] && Sign(values[1]) != Sign(values[2])) return false;

            return true;
        }

        public static Vector2 ClosestPointOnSegment(Vector2 a, Vector2 b, Vector2 point)
        {
            // When a equals b, the direction is zero, v is 0 and a is returned.
            Vector2 direction = (b - a).normalized;
            float v = Vector2.Dot(point - a, direction);
            if (v < 0f) return a;
            if (v > (b - a).magnitude) return b;
            return a + direction * v;
        }

        // http://en.wikipedia.org/wiki/Cubic_Hermite_spline
        public static Vector3 Hermite(Vector3 p0, Vector3 v0, Vector3 p1, Vector3 v1, float t)
        {
            // The endpoints are returned exactly rather than evaluated.
            if (Mathf.Approximately(t, 0f)) return p0;
            else if (Mathf.Approximately(t, 1f)) return p1;

            // Here t2 holds 2t and t3 holds t². The four terms are the Hermite basis:
            // (1+2t)(t-1)², t(t-1)², t²(3-2t) and t²(t-1).
            float t2 = 2f * t;
            float t3 = t * t;
            float h = t - 1;
            float h2 = h * h;
            return (1f + t2) * h2 * p0 + t * h2 * v0 + t3 * (3f - t2) * p1 + t3 * h * v1;
        }

        public static float AngleAroundAxis(Vector3 from, Vector3 to, Vector3 axis)
        {
            // Project onto the plane perpendicular to axis
            from = from - Vector3.Project(from, axis);
            to = to - Vector3.Project(to, axis);

            float angle = Vector3.Angle(from, to);

            // Vector3.Angle is unsigned, so the sign comes from whether the turn from→to is
            // counter to the axis.
            return angle * ((Vector3.Dot(axis, Vector3.Cross(from, to)) < 0f) ? -1f : 1f);
        }
		
		public static Vector3 CalculateBasicFaceNormal(Vector3 v1, Vector3 v2, Vector3 v3)  
		{ 
		    Vector3 normal = Vector3.Cross(v2-v1, v3-v1); 
		    normal.Normalize(); 
		
		    return normal; 
		} 
		
		
		/// <summary>
		/// The length equals twice the triangle's area. Graph only uses the direction's sign.
		/// </summary>
		public static Vector3 CalculateBasicFaceNormalWithoutNormalize(Vector3 v1, Vector3 v2, Vector3 v3) 
		{ 
		    Vector3 normal = Vector3.Cross(v2-v1, v3-v1); 
		
		    return normal; 
		} 


        /// <summary>
        /// Steps from by delta in whichever direction lands angularly closer to to; there is no
        /// clamp at the target. For example, from 170 and to -170 with delta 5 give 175 (15° away)
        /// over 165 (25° away).
        /// </summary>
        public static float AngleShift(float from,float to, float delta)
        {
            from = AngleClamp(from);
            to = AngleClamp(to);

            float fd = AngleClamp(from + delta);
            float fzd = AngleClamp(from - delta);

            float dDelta = AngleDelta(fd, to);
            float zdDelta = AngleDelta(fzd, to);

            float result = dDelta<zdDelta?fd : fzd;
            return result;
        }

        public static float AngleDelta(float from,float to)
        {
            from = AngleClamp(from);
            to = AngleClamp(to);

            float d = Mathf.Abs(from - to);
            // The shortest separation on the circle. For example, 170 and -170 give min(340, 20) =
            // 20.
            return Mathf.Min(d, 360f - d);
        }

        public static float AngleClamp(float angle)
        {
            //the angle is between -180 to +180
            if (angle > 180f) return angle - 360f;
            // Wraps by a single 360 step, so results fall in -180..180 only for inputs within
            // -540..540.
            if (angle < -180f) return angle + 360f;
            return angle;
        }
    }
}
