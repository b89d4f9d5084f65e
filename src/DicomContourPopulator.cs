/*
 * Builds a contour from a DICOM item: its geometric type, its points parsed from flat x, y, z
 * triples, and a set of plane points chosen from those points.
 */
using System.Collections.Generic;
using DM;
using BaseMath;
using MathNet.Spatial.Euclidean;
using System.Linq;

namespace Pop
{
  public class DicomContourPopulator : IContourPopulator
  {
    public DicomContourPopulator(DM.IDataFactory _data_factory)
    {
      DataFactory = _data_factory;
    }

    public DM.IDataFactory DataFactory {  get; }
    public DM.IDataModel DataModel => null;
    public IObjectMap ObjectMap => null;

    public object Process(IObject _object, object _object_to_populate = null)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    public object Process(IDicomObject _object)
    {
      DM.IContour contour = DataFactory.CreateContour();
      string geom = null;
      if (_object.Contains(TagType.ContourGeometricType))
      {
        geom = _object.Get<string>(TagType.ContourGeometricType, 0);
      }
      contour.GeometricType = ContourGeometricType(geom);
      if (_object.Contains(TagType.ContourData))
      {
        double[] contourData = _object.Get<double[]>(TagType.ContourData, 0);
        if (contourData != null)
        {
          // ToArray runs the lazy parser once. An invalid value count gives an empty array.
          ICollection<Point3D> points = ParseToPoints(contourData).ToArray();
          contour.ApplyPoints(points);
          // Plane points are tried first, then line points, then a single point. Each fallback is
          // used only when the previous result is null.
          ICollection<Point3D> planePoints = points.GetPlanePoints();
          if(planePoints == null)
          {
            planePoints = points.GetLinePoints();
            if (planePoints == null)
            {
              planePoints = points.GetPoint( );
            }
          }
          contour.SetPlanePoints(planePoints);
        }
      }
      return contour;
    }

    /// <summary>
    /// Exact match: null, which is also what a missing tag gives, maps to Undefined, and unlisted
    /// text maps to Unspecified.
    /// </summary>
    internal DM.ContourGeometricType ContourGeometricType(string _type)
    {
      switch(_type)
      {
        case null: return DM.ContourGeometricType.Undefined;
        case "POINT": return DM.ContourGeometricType.Point;
        case "OPEN_PLANAR": return DM.ContourGeometricType.OpenPlanar;
        case "OPEN_NONPLANAR": return DM.ContourGeometricType.OpenNonPlanar;
        case "CLOSED_PLANAR": return DM.ContourGeometricType.ClosedPlanar;
        default:return DM.ContourGeometricType.Unspecified;
      }
    }

    internal IEnumerable<Point3D> ParseToPoints(double[] _data)
    {
      int values_count = _data.Count();
      // A length not divisible by 3 yields no points at all: 9 values give 3 points, 10 give none.
      if (values_count % 3 != 0)
      {
        yield break;
      }
      for (int i = 0; i < values_count; i += 3)
      {
        yield return new Point3D(_data[i], _data[i + 1], _data[i + 2]);
      }
    }
  }
}
