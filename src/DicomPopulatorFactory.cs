/*
 * Builds the concrete DICOM populators behind the IDicomPopulatorFactory interface. It holds no
 * state, and every method except the contour one returns a new populator on each call. Each
 * populator is wired with the model, data factory, object map, parent plan or beam, and factory it
 * needs. Populators that create children receive a factory instance as an argument and use it to
 * make those children. A caller can therefore pass a different factory, as the loader does for
 * structure sets, to change which child populators are built.
 */
using System.Collections.Generic;
using DM;
using BLCommon;

namespace Pop
{
  public class DicomPopulatorFactory : IDicomPopulatorFactory
  {
    public IPopulatorTools CreatePopulatorTools()
    {
      // Each call makes new populator tools; DicomPopulatorRoot caches the first one it gets.
      return new DicomPopulatorTools();
    }

    public IPopulator CreateDicomPlanPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomPlanPopulator(_data_model, _data_factory, _object_map, _populator_factory);
    }

    public IStructureSetPopulator CreateDicomStructureSetPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomStructureSetPopulator(_data_model, _data_factory, _object_map, _populator_factory);
    }

    /// <summary>
    /// Beam and application setup populators are bound to the plan passed in, and the plan
    /// populator makes one for each plan it processes.
    /// </summary>
    public IPopulator CreateDicomBeamPopulator(IPlan _plan, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomBeamPopulator(_plan, _data_factory, _object_map, _populator_factory);
    }

    public IImagePopulator CreateDicomImagePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomImagePopulator(_data_model, _data_factory, _object_map, _populator_factory);
    }

    public IPopulator CreateDicomPatientPopulator(IDataModel _data_model, IDataFactory _data_factory)
    {
      return new DicomPatientPopulator(_data_model, _data_factory);
    }

    public IPopulator CreateDicomSeriesPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomSeriesPopulator(_data_model, _data_factory, _object_map, _populator_factory);
    }

    public IPopulator CreateDicomDosePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomDosePopulator(_data_model, _data_factory, _object_map, _populator_factory);
    }

    /// <summary>
    /// Control point populators are bound to one beam.
    /// </summary>
    public IPopulator CreateDicomControlPointPopulator(IBeam _beam, IDataFactory _data_factory, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomControlPointPopulator(_beam, _data_factory, _populator_factory);
    }

    public IPopulator CreateDicomBeamLimitingDevicePopulator(IDataFactory _data_factory)
    {
      return new DicomBeamLimitingDevicePopulator(_data_factory);
    }

    /// <summary>
    /// Takes the beam's limiting devices keyed by device type, rather than the beam itself.
    /// </summary>
    public IPopulator CreateDicomBeamLimitingDevicePositionPopulator(IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice> _beam_limiting_devices, IDataFactory _data_factory)
    {
      return new DicomBeamLimitingDevicePositionPopulator(_beam_limiting_devices, _data_factory);
    }

    public IPopulator CreateDicomApplicationSetupPopulator(IPlan _plan, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomApplicationSetupPopulator(_plan, _data_factory, _object_map, _populator_factory);
    }

    public IPopulator CreateDicomROIPopulator(IDataFactory _data_factory, IObjectMap _object_map)
    {
      return new DicomROIPopulator(_data_factory, _object_map);
    }

    public IPopulator CreateDicomContourPopulator(IDataFactory _data_factory)
    {
      // No contour populator is built: this always returns null, so any caller must check the
      // result before use.
      return null;
    }

    public IPopulator CreateDicomRTImagePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return new DicomRTImagePopulator(_data_model, _data_factory, _object_map, _populator_factory);
    }

    public IPopulator CreateDicomApprovalModulePopulator(IDataFactory _data_factory)
    {
      return new DicomApprovalModulePopulator(_data_factory);
    }

    public IPopulator CreateDicomROIObservationPopulator(IDataFactory _data_factory)
    {
      return new DicomROIObservationPopulator(_data_factory);
    }
  }
}
