/*
 * Creates an ROI from a DICOM item and links it to the frame of reference that the object map
 * holds for its referenced UID.
 */
using DM;

namespace Pop
{
  public class DicomROIPopulator : IROIPopulator
  {
    public DicomROIPopulator(DM.IDataFactory _data_factory, IObjectMap _object_map)
    {
      DataFactory = _data_factory;
      ObjectMap = _object_map;
    }

    public DM.IDataFactory DataFactory { get; private set; }

    public DM.IDataModel DataModel => null;
    public IObjectMap ObjectMap { get; private set; }

    public object Process(IObject _object, object _object_to_populate = null)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject) : null;
    }

    private object Process(IDicomObject _object)
    {
      DM.IROI roi = DataFactory.CreateROI();
      roi.Name = _object.Get<string>(TagType.ROIName, 0);
      roi.Number = _object.Get<int>(TagType.ROINumber, 0);
      string refFrameUID = _object.Get<string>(TagType.ReferencedFrameOfReferenceUID, 0);
      // The frame of reference comes from the object map, so ROIs naming the same UID share one
      // instance, and its UID is written from the item on each call.
      DM.IFrameOfReference frameOfReference = ObjectMap.GetFORReference(refFrameUID, DataFactory);
      frameOfReference.FrameOfReferenceUID = refFrameUID;
      roi.ReferencedFrameOfReference = frameOfReference;
      return roi;
    }
  }
}
