/*
 * Creates a new ROI observation and copies its interpreted type, referenced ROI number and label
 * from a DICOM item.
 */
using DM;

namespace Pop
{
  class DicomROIObservationPopulator : IROIObservationPopulator
  {
    public DicomROIObservationPopulator(DM.IDataFactory _data_factory)
    {
      DataFactory = _data_factory;
    }

    public DM.IDataFactory DataFactory { get; }
    public DM.IDataModel DataModel => throw new System.NotImplementedException();
    public IObjectMap ObjectMap => throw new System.NotImplementedException();

    /// <summary>
    /// Returns null for an object that is not an IDicomObject.
    /// </summary>
    public object Process(IObject _object, object _object_to_populate = null)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    /// <summary>
    /// Unlike the ROI populator, nothing here goes through the object map, so each call gives a
    /// separate observation.
    /// </summary>
    public object Process(IDicomObject _object)
    {
      DM.IROIObservation roiObservation = DataFactory.CreateROIObservation();
      roiObservation.RTROIInterpretedType = _object.Get<string>(TagType.RTROIInterpretedType, 0);
      roiObservation.ReferencedROINumber = _object.Get<int>(TagType.ReferencedROINumber, 0);
      roiObservation.ROIObservationLabel = _object.Get<string>(TagType.ROIObservationLabel, 0);
      return roiObservation;
    }
  }
}
