/*
 * Supplies a reduced set of populators: it constructs contour and patient populators and returns
 * null for the ROI observation, ROI and series populators.
 */
using DM;

namespace Pop
{
  class DicomExtendedPopulatorFactory : IDicomPopulatorFactory
  {
    public DicomExtendedPopulatorFactory()
    {
    }

    public IPopulator CreateDicomApplicationSetupPopulator(DM.IPlan _plan, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulator CreateDicomApprovalModulePopulator(DM.IDataFactory _data_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulator CreateDicomBeamLimitingDevicePopulator(DM.IDataFactory _data_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulator CreateDicomBeamLimitingDevicePositionPopulator(System.Collections.Generic.IReadOnlyDictionary<DM.RTBeamLimitingDeviceType, DM.IBeamLimitingDevice> _beam_limiting_devices, DM.IDataFactory _data_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulator CreateDicomBeamPopulator(DM.IPlan _plan, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    /// <summary>
    /// Each call returns a new contour populator bound to the given data factory.
    /// </summary>
    public IPopulator CreateDicomContourPopulator(DM.IDataFactory _data_factory)
    {
      return new DicomContourPopulator(_data_factory);
    }

    public IPopulator CreateDicomControlPointPopulator(DM.IBeam _beam, DM.IDataFactory _data_factory, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulator CreateDicomDosePopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    public IImagePopulator CreateDicomImagePopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    /// <summary>
    /// Each call returns a new patient populator bound to the given data model and data factory.
    /// </summary>
    public IPopulator CreateDicomPatientPopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory)
    {
      return new DicomPatientPopulator(_data_model, _data_factory);
    }

    public IPopulator CreateDicomPlanPopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulator CreateDicomROIObservationPopulator(DM.IDataFactory _data_factory)
    {
      return null;
    }

    public IPopulator CreateDicomROIPopulator(DM.IDataFactory _data_factory, IObjectMap _object_map)
    {
    return null;
    }

    public IPopulator CreateDicomRTImagePopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    /// <summary>
    /// DicomRTImagePopulator calls Process on this result through ?., so a null here leaves an
    /// image's series unset.
    /// </summary>
    public IPopulator CreateDicomSeriesPopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      return null;
    }

    public IStructureSetPopulator CreateDicomStructureSetPopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      throw new System.NotImplementedException();
    }

    public IPopulatorTools CreatePopulatorTools()
    {
      throw new System.NotImplementedException();
    }
  }
}
