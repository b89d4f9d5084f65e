using System.Collections.Generic;
using System.Linq;
using MathNet.Spatial.Euclidean;

namespace DM
{
    public class Contour : IContour
    {
        public ContourGeometricType GeometricType { get; set; }
        public IReadOnlyList<Point3D> Points { get; private set; } = new Point3D[0];
        /// <summary>
        /// The points that fix the contour's plane: three, or fewer for a line or a point.
        /// </summary>
        public IReadOnlyList<Point3D> PlanePoints { get; private set; } = new Point3D[0];

        public void ApplyPoints(IEnumerable<Point3D> _points)
        {
            Points = _points.ToArray();
        }

        public void SetPlanePoints(IEnumerable<Point3D> _points)
        {
            PlanePoints = _points.ToArray();
        }
    }
}
