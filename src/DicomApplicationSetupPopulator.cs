/*
 * Populates the shared application setup object of a plan from a DICOM item and marks it complete.
 */
using DM;

namespace Pop
{
  public class DicomApplicationSetupPopulator : IApplicationSetupPopulator
  {
    #region Constructor

    public DicomApplicationSetupPopulator(DM.IPlan _plan, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      DataFactory = _data_factory;
      ObjectMap = _object_map;
      Plan = _plan;
    }

    #endregion

    #region Properties
    public DM.IPlan Plan { get; private set; }
    public DM.IDataFactory DataFactory { get; private set; }
    public DM.IDataModel DataModel => null;
    public IObjectMap ObjectMap { get; set; }
    #endregion

    #region Methods

    /// <summary>
    /// Returns null for an object that is not an IDicomObject.
    /// </summary>
    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    /// <summary>
    /// The setup is fetched from the object map by plan and setup number, so items with the same
    /// number update one instance. The lock keeps concurrent writers to that instance from
    /// interleaving, and the completeness state is set only when the setup exposes one.
    /// </summary>
    private object Process(IDicomObject _object)
    {
      int appSetupNum = _object.Get<int>(TagType.ApplicationSetupNumber, 0);
      DM.IApplicationSetup appSetup = ObjectMap.GetApplicationSetupReference(Plan, appSetupNum, DataFactory);
      lock (appSetup)
      {
        appSetup.ApplicationSetupNumber = appSetupNum;
        appSetup.ApplicationSetupName = _object.Get<string>(TagType.ApplicationSetupName, 0);
        appSetup.ApplicationSetupType = _object.Get<string>(TagType.ApplicationSetupType, 0);
        if (appSetup.CompletenessStateInterface != null)
          appSetup.CompletenessStateInterface.CompletenessState = DM.CompletenessStateType.CompleteObject;
      }

      return appSetup;
    }

    #endregion
  }
}
