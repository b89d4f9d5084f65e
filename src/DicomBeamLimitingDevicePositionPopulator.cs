/*
 * Builds a beam limiting device position whose number of values is taken from the known device of
 * the same type.
 */
using System.Collections.Generic;
using DM;

namespace Pop
{
  public class DicomBeamLimitingDevicePositionPopulator : IBeamLimitingDevicePositionPopulator
  {
    public DicomBeamLimitingDevicePositionPopulator(IReadOnlyDictionary<DM.RTBeamLimitingDeviceType, DM.IBeamLimitingDevice> _beam_limiting_devices, DM.IDataFactory _data_factory)
    {
      DataFactory = _data_factory;
      BeamLimitingDevices = _beam_limiting_devices;
    }

    public DM.IDataFactory DataFactory { get; }
    public DM.IDataModel DataModel => null;
    public IObjectMap ObjectMap => null;

    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    IReadOnlyDictionary<DM.RTBeamLimitingDeviceType, DM.IBeamLimitingDevice> BeamLimitingDevices { get; }

    private object Process(IDicomObject _object)
    {
      DM.IBeamLimitingDevicePosition ldposition = DataFactory.CreateBeamLimitingDevicePosition();
      // The type is converted with the device populator's converter, so it matches the keys of
      // BeamLimitingDevices.
      ldposition.Type = DicomBeamLimitingDevicePopulator.BeamLimitingDeviceTypeConverter(_object.Get<string>(TagType.RTBeamLimitingDeviceType, 0));

      DM.IBeamLimitingDevice bldevice;
      // TryGetValue leaves bldevice null when no device of this type was given, and the item then
      // yields null.
      BeamLimitingDevices.TryGetValue(ldposition.Type, out bldevice);
      int? numberOfLeafJawPairs = bldevice?.NumberOfLeafJawPairs;
      if (numberOfLeafJawPairs == null)
      {
        return null;
      }
      List<double> leafJawPositions = new List<double>();
      // Each pair has two positions, so a device with 60 pairs reads 120 values, indices 0 to 119.
      for (int i = 0; i < numberOfLeafJawPairs.Value*2; i++)
      {
        leafJawPositions.Add(_object.Get<double>(TagType.LeafJawPositions, i, 0.0));
      }
      ldposition.SetLeafJawPositions(leafJawPositions);
      return ldposition;
    }
  }
}
