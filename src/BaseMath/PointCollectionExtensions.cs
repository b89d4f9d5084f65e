using System.Collections.Generic;
using System.Linq;
using MathNet.Spatial.Euclidean;

namespace BaseMath
{
    /// <summary>
    /// Picks the points of a contour that fix its plane, its line or its place.
    /// </summary>
    public static class PointCollectionExtensions
    {
        /// <summary>
        /// The first point, the first point apart from it and the first point off the line through
        /// those two; null when all points lie on one line.
        /// </summary>
        public static ICollection<Point3D> GetPlanePoints(this ICollection<Point3D> _points)
        {
            var line = _points.GetLinePoints();
            if (line == null)
                return null;
            Point3D first = line.First();
            Vector3D direction = line.Last() - first;
            foreach (var point in _points)
            {
                if (direction.CrossProduct(point - first).Length > 1e-9)
                    return new List<Point3D> { first, line.Last(), point };
            }
            return null;
        }

        /// <summary>
        /// The first point and the first point that differs from it; null when there is none.
        /// </summary>
        public static ICollection<Point3D> GetLinePoints(this ICollection<Point3D> _points)
        {
            if (_points.Count == 0)
                return null;
            Point3D first = _points.First();
            foreach (var point in _points)
            {
                if ((point - first).Length > 1e-9)
                    return new List<Point3D> { first, point };
            }
            return null;
        }

        /// <summary>
        /// The first point, or nothing for an empty collection.
        /// </summary>
        public static ICollection<Point3D> GetPoint(this ICollection<Point3D> _points)
        {
            return _points.Take(1).ToList();
        }
    }
}
