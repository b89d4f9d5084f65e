using System.Collections.Generic;
using DM;
using BLCommon;

namespace Pop
{
  /// <summary>
  /// Builds a new populator on each call. Sub-populators receive the factory passed in, so an
  /// extended factory propagates down the tree.
  /// </summary>
  public class DicomPopulatorFactory : IDicomPopulatorFactory
  {
    public IPopulatorTools CreatePopulatorTools()
    {
      return new DicomPopulatorTools();
    }

    public IPopulator CreateDicomPlanPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator plan_populator = new DicomPlanPopulator(_data_model, _data_factory, _object_map, _populator_factory);
      return plan_populator;
    }

    /// <summary>
    /// Returns the structure-set-specific interface, which callers such as the loader use directly.
    /// </summary>
    public IStructureSetPopulator CreateDicomStructureSetPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IStructureSetPopulator structure_set_populator = new DicomStructureSetPopulator(_data_model, _data_factory, _object_map, _populator_factory);
      return structure_set_populator;
    }

    /// <summary>
    /// Beam and application setup populators are bound to one plan and add to that plan.
    /// </summary>
    public IPopulator CreateDicomBeamPopulator(IPlan _plan, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator beam_populator = new DicomBeamPopulator(_plan, _data_factory, _object_map, _populator_factory);
      return beam_populator;
    }

    public IImagePopulator CreateDicomImagePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IImagePopulator image_populator = new DicomImagePopulator(_data_model, _data_factory, _object_map, _populator_factory);
      return image_populator;
    }

    public IPopulator CreateDicomPatientPopulator(IDataModel _data_model, IDataFactory _data_factory)
    {
      IPopulator patient_populator = new DicomPatientPopulator(_data_model, _data_factory);
      return patient_populator;
    }

    public IPopulator CreateDicomSeriesPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator series_populator = new DicomSeriesPopulator(_data_model, _data_factory, _object_map, _populator_factory);
      return series_populator;
    }

    public IPopulator CreateDicomDosePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator dose_populator = new DicomDosePopulator(_data_model, _data_factory, _object_map, _populator_factory);
      return dose_populator;
    }

    /// <summary>
    /// Control point populators are bound to one beam.
    /// </summary>
    public IPopulator CreateDicomControlPointPopulator(IBeam _beam, IDataFactory _data_factory, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator control_point_populator = new DicomControlPointPopulator(_beam, _data_factory, _populator_factory);
      return control_point_populator;
    }

    public IPopulator CreateDicomBeamLimitingDevicePopulator(IDataFactory _data_factory)
    {
      IPopulator beam_limiting_device_populator = new DicomBeamLimitingDevicePopulator(_data_factory);
      return beam_limiting_device_populator;
    }

    /// <summary>
    /// Positions are resolved against the devices already created for a beam, keyed by device type.
    /// </summary>
    public IPopulator CreateDicomBeamLimitingDevicePositionPopulator(IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice> _beam_limiting_devices, IDataFactory _data_factory)
    {
      IPopulator beam_limiting_device_position_populator = new DicomBeamLimitingDevicePositionPopulator(_beam_limiting_devices, _data_factory);
      return beam_limiting_device_position_populator;
    }

    public IPopulator CreateDicomApplicationSetupPopulator(IPlan _plan, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator series_populator = new DicomApplicationSetupPopulator(_plan, _data_factory, _object_map, _populator_factory);
      return series_populator;
    }

    public IPopulator CreateDicomROIPopulator(IDataFactory _data_factory, IObjectMap _object_map)
    {
      IPopulator roi_populator = new DicomROIPopulator(_data_factory, _object_map);
      return roi_populator;
    }

    /// <summary>
    /// Always returns null, so callers must handle a missing contour populator.
    /// </summary>
    public IPopulator CreateDicomContourPopulator(IDataFactory _data_factory)
    {
      return null;
    }

    public IPopulator CreateDicomRTImagePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      IPopulator rt_image_populator = new DicomRTImagePopulator(_data_model, _data_factory, _object_map, _populator_factory);
      return rt_image_populator;
    }

    public IPopulator CreateDicomApprovalModulePopulator(IDataFactory _data_factory)
    {
      IPopulator approval_module_populator = new DicomApprovalModulePopulator(_data_factory);
      return approval_module_populator;
    }

    public IPopulator CreateDicomROIObservationPopulator(IDataFactory _data_factory)
    {
      IPopulator roi_observation_populator = new DicomROIObservationPopulator(_data_factory);
      return roi_observation_populator;
    }
  }
}
