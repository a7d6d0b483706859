using System.Collections.Generic;
using UnityEngine;

namespace PVR.PXR_Utils
{
    /// <summary>
    /// Convex hull on the floor plane (x, z) by Graham's scan. Seen from above, with x to the right
    /// and z forward, the hull runs clockwise. Each point keeps its own y.
    /// </summary>
    public class GrahamScan
    {
        public List<Vector3> Aritmetic(List<Vector3> points)
        {
            // The point with the smallest z (then smallest x) is always on the hull.
            int startIndex = 0;
            for (int i = 1; i < points.Count; i++)
            {
                if (points[i].z < points[startIndex].z || (points[i].z == points[startIndex].z && points[i].x < points[startIndex].x))
                {
                    startIndex = i;
                }
            }
            Vector3 start = points[startIndex];
            List<Vector3> sorted = new List<Vector3>(points);
            sorted.RemoveAt(startIndex);
            // Counter-clockwise around the start; on one ray the nearer point comes first.
            sorted.Sort((a, b) =>
            {
                double cross = Cross(start, a, b);
                if (cross != 0)
                {
                    return cross > 0 ? -1 : 1;
                }
                return DistanceSq(start, a).CompareTo(DistanceSq(start, b));
            });

            // Points that do not make a left turn are dropped, so collinear and repeated points
            // leave the hull too.
            List<Vector3> hull = new List<Vector3>();
            hull.Add(start);
            foreach (Vector3 point in sorted)
            {
                while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], point) <= 0)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(point);
            }
            // Built counter-clockwise, handed back clockwise.
            hull.Reverse();
            return hull;
        }

        /// <summary>
        /// Positive when o, a, b turn counter-clockwise seen from above. Worked in double so that
        /// nearly collinear points keep one consistent order in the sort.
        /// </summary>
        private static double Cross(Vector3 o, Vector3 a, Vector3 b)
        {
            return ((double)a.x - o.x) * ((double)b.z - o.z) - ((double)a.z - o.z) * ((double)b.x - o.x);
        }

        private static double DistanceSq(Vector3 a, Vector3 b)
        {
            return ((double)a.x - b.x) * ((double)a.x - b.x) + ((double)a.z - b.z) * ((double)a.z - b.z);
        }
    }
}
