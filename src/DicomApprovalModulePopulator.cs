/*
 * Builds an approval module from a DICOM item's approval status, review date and time, and
 * reviewer name.
 */
using DM;

namespace Pop
{
  class DicomApprovalModulePopulator : IPopulator
  {
    #region  Constructors
    public DicomApprovalModulePopulator(DM.IDataFactory _data_factory)
    {
      DataFactory = _data_factory;
    }
    public DM.IDataFactory DataFactory { get; }
    public DM.IDataModel DataModel => throw new System.NotImplementedException();
    public IObjectMap ObjectMap => throw new System.NotImplementedException();
    #endregion

    #region Public Methods

    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Items without an approval status yield null rather than a module.
    /// </summary>
    private object Process(IDicomObject _object)
    {
      if (!_object.Contains(TagType.ApprovalStatus))
        return null;

      // A new module is created on each call, unlike the shared objects taken from the object map.
      DM.IApprovalModule approvalModule = DataFactory.CreateApprovalModule();
      approvalModule.ApprovalStatus = String2DicomApprovalStatusConverter(_object.Get<string>(TagType.ApprovalStatus, 0));
      // The separate date and time tags are combined into one value by PopUsuals.
      approvalModule.ReviewDateTime = PopUsuals.DateTimeFromDicomObject(_object, TagType.ReviewDate, TagType.ReviewTime);
      approvalModule.ReviewerName = _object.Get<string>(TagType.ReviewerName, 0);
      return approvalModule;
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Maps the status text by exact, case-sensitive match: null gives Invalid, "APPROVED",
    /// "REJECTED" and "UNAPPROVED" give their states, and any other text, such as "approved" in
    /// lower case, gives Unknown.
    /// </summary>
    internal static DM.ApprovalStatus String2DicomApprovalStatusConverter(string _approval_status)
    {
      if (_approval_status == null)
        return DM.ApprovalStatus.Invalid;

      switch (_approval_status)
      {
        case "APPROVED":
          return DM.ApprovalStatus.Approved;
        case "REJECTED":
          return DM.ApprovalStatus.Rejected;
        case "UNAPPROVED":
          return DM.ApprovalStatus.UnApproved;
        default:
          return DM.ApprovalStatus.Unknown;
      }
    }

    #endregion

  }
}
