/*
 * Builds a beam limiting device from a DICOM item: its type, its number of leaf or jaw pairs and
 * its leaf position boundaries. The static type converter is also used by the position populator,
 * so both map type text the same way.
 */
using System.Collections.Generic;
using DM;

namespace Pop
{
  public class DicomBeamLimitingDevicePopulator : IBeamLimitingDevicePopulator
  {
    public DicomBeamLimitingDevicePopulator(DM.IDataFactory _data_factory)
    {
      DataFactory = _data_factory;
    }

    public DM.IDataFactory DataFactory { get; }

    public DM.IDataModel DataModel => null;
    public IObjectMap ObjectMap => null;

    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    /// <summary>
    /// Exact, case-sensitive match: null gives Undefined and any unlisted text gives Other.
    /// </summary>
    public static DM.RTBeamLimitingDeviceType BeamLimitingDeviceTypeConverter(string _beam_limiting_device_type)
    {
      if (_beam_limiting_device_type == null)
        return DM.RTBeamLimitingDeviceType.Undefined;

      switch (_beam_limiting_device_type)
      {
        case "ASYMX":
          return DM.RTBeamLimitingDeviceType.AsymX;
        case "ASYMY":
          return DM.RTBeamLimitingDeviceType.AsymY;
        case "MLCX":
          return DM.RTBeamLimitingDeviceType.MultiLeafCollimatorX;
        case "MLCY":
          return DM.RTBeamLimitingDeviceType.MultiLeafCollimatorY;
        case "X":
          return DM.RTBeamLimitingDeviceType.X;
        case "Y":
          return DM.RTBeamLimitingDeviceType.Y;
        default:
          return DM.RTBeamLimitingDeviceType.Other;
      }
    }

    private object Process(IDicomObject _object)
    {
      DM.IBeamLimitingDevice bldevice = DataFactory.CreateBeamLimitingDevice();
      bldevice.Type = BeamLimitingDeviceTypeConverter(_object.Get<string>(TagType.RTBeamLimitingDeviceType, 0));
      // A multileaf collimator without a pair count yields null. Other types without one keep
      // whatever count the factory gave the new device.
      if (_object.Contains(TagType.NumberOfLeafJawPairs))
      {
        bldevice.NumberOfLeafJawPairs = _object.Get<int>(TagType.NumberOfLeafJawPairs, 0);
      }
      else if(bldevice.Type == DM.RTBeamLimitingDeviceType.MultiLeafCollimatorX || bldevice.Type == DM.RTBeamLimitingDeviceType.MultiLeafCollimatorY)
      {
        return null;
      }
      List<double> leaf_positions = new List<double>();
      // N pairs have N + 1 boundaries, so 60 leaf pairs read indices 0 to 60, which is 61 values.
      for (int i = 0; i < bldevice.NumberOfLeafJawPairs + 1; i++)
      {
        leaf_positions.Add(_object.Get<double>(TagType.LeafPositionBoundaries, i, 0.0));
      }
      bldevice.ApplyLeafPositionBoundaries(leaf_positions);
      return bldevice;
    }
  }
}
