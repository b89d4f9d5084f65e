/*
 * Fills an RT image from a DICOM item and links it to its patient, series, plan and beam. The
 * image is the object passed in or, failing that, the one the object map holds for the item's UID,
 * and an image already marked complete is returned untouched. Patient and series come from
 * populators made by the populator factory, and the plan and beam come from the object map. The
 * image is marked complete last, so later calls for the same image return early.
 */
using System.Collections.Generic;
using DM;

namespace Pop
{
  class DicomRTImagePopulator : IRTImagePopulator
  {
    public DicomRTImagePopulator(DM.IDataModel _data_model,DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      DataModel = _data_model;
      DataFactory = _data_factory;
      ObjectMap = _object_map;
      PopulatorFactory = _populator_factory;
    }

    public DM.IDataFactory DataFactory { get; private set; }
    public DM.IDataModel DataModel { get; private set; }
    public IObjectMap ObjectMap { get; private set; }

    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicomObject = _object as IDicomObject;
      return dicomObject != null ? Process(dicomObject, _object_to_populate) : null;
    }

    IDicomPopulatorFactory PopulatorFactory { get; set; }

    private object Process(IDicomObject _object, object _object_to_populate)
    {
      string uid = _object.UID;
      DM.IRTImage rt_image = _object_to_populate as DM.IRTImage;

      if (rt_image == null)
      {
        rt_image = ObjectMap.GetRTImageReference(uid, DataFactory);
      }
      if ( rt_image.CompletenessStateInterface != null && rt_image.CompletenessStateInterface.CompletenessState== DM.CompletenessStateType.CompleteObject)
      {
        return rt_image;
      }

      rt_image.RegisterSourceNotification();
      rt_image.Modality = _object.Get<string>(TagType.Modality, 0);
      rt_image.RTImageDescription = _object.Get<string>(TagType.RTImageDescription, 0);
      rt_image.RTImageLabel = _object.Get<string>(TagType.RTImageLabel, 0);
      rt_image.RTImageName = _object.Get<string>(TagType.RTImageName, 0);
      // The image type is read from value index 2, the third value.
      rt_image.RTImageType = _object.Get<string>(TagType.ImageType, 2);
      rt_image.CreationDateTime = PopUsuals.DateTimeFromDicomObject(_object, TagType.InstanceCreationDate, TagType.InstanceCreationTime);
      if (_object.Contains(TagType.ReferencedBeamNumber))
      {
        rt_image.BeamNumber = _object.Get<int>(TagType.ReferencedBeamNumber, 0);
      }
      // The isocenter is read only when the tag exists, as the three values at indices 0, 1 and 2
      // for x, y and z.
      rt_image.HasIsocenter = _object.Contains(TagType.IsocenterPosition);
      if (rt_image.HasIsocenter)
      {
        rt_image.IsocenterPositionX = _object.Get<double>(TagType.IsocenterPosition, 0);
        rt_image.IsocenterPositionY = _object.Get<double>(TagType.IsocenterPosition, 1);
        rt_image.IsocenterPositionZ = _object.Get<double>(TagType.IsocenterPosition, 2);
      }

      IPopulator patientPopulator = PopulatorFactory.CreateDicomPatientPopulator(DataModel, DataFactory);

      rt_image.Patient = patientPopulator.Process(_object, null) as DM.IPatient;
      rt_image.Patient.AddObject(rt_image);

      // Series
      if (_object.Get<string>(TagType.SeriesInstanceUID, 0) != null)
      {
        // The series is looked for only when the item has a series instance UID. It is linked only
        // when the factory gives a populator that returns an ISeries, and it is then added to the
        // data model and given this image.
        DM.ISeries series = PopulatorFactory.CreateDicomSeriesPopulator(DataModel, DataFactory, ObjectMap, PopulatorFactory)?.Process(_object, null) as DM.ISeries;
        if (series != null)
        {
          rt_image.Series = series;
          DataModel.AddSeries(rt_image.Series);
          rt_image.Series.AddObject(rt_image);
        }
      }

      ProcessReferencedRTPlanSequence(rt_image, _object);

      if (rt_image.CompletenessStateInterface != null)
      {
        rt_image.CompletenessStateInterface.CompletenessState = DM.CompletenessStateType.CompleteObject;
      }

      return rt_image;
    }

    private void ProcessReferencedRTPlanSequence(DM.IRTImage _rt_image, IDicomObject _object)
    {
      List<IDicomObject> plans = _object.GetSequence(TagType.ReferencedRTPlanSequence);
      // A plan is linked only when the sequence has exactly one item with a referenced SOP
      // instance UID. Zero or several items leave the image without a plan.
      if (plans.Count == 1)
      {
        string sopInstanceUid = plans[0].Get<string>(TagType.ReferencedSOPInstanceUID, 0);
        if (sopInstanceUid != null)
        {
          DM.IPlan plan = ObjectMap.GetPlanReference(sopInstanceUid, DataFactory);
          if (plan != null)
          {
            // The plan is shared through the object map, so its links are changed under its lock
            // to keep concurrent populators from interleaving.
            lock (plan)
            {
              // A plan whose completeness state is NoData takes this image's patient. A plan in
              // any other state keeps its own patient.
              if (plan != null && plan.CompletenessStateInterface?.CompletenessState == DM.CompletenessStateType.NoData)
              {
                plan.Patient = _rt_image.Patient;
              }
              _rt_image.Plan = plan;
              _rt_image.ReferencedPlanUID = sopInstanceUid;
              _rt_image.Plan.AddRTImage(_rt_image);
              DataModel.AddPlan(plan);
            }
            // The beam is looked up on the plan only when the image carries a referenced beam
            // number.
            if (_rt_image.BeamNumber.HasValue)
            {
              var beam_ref = ObjectMap.GetBeamReference(_rt_image.Plan, _rt_image.BeamNumber.Value, DataFactory);
              beam_ref?.AddRTImage(_rt_image);
            }
          }
        }
      }
    }

  }
}
