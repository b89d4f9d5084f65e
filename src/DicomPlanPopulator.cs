/*
 * Fills an RT plan from a DICOM object and links it into the data model. Process takes the plan
 * passed in, or looks it up by SOP instance UID in the object map, and skips it if it is already
 * marked defined. It then copies the plan tags, resolves the patient and series, builds beams and
 * application setups through child populators from the injected factory, and attaches the
 * structure set, frame of reference and approval. The plan is marked defined and only then
 * classified, because the plan type reads the brachy type and beam flag set earlier, and the
 * external subtype reads the plan type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DM;

namespace Pop
{
  /// <summary>
  /// Provides custom functionality for processing a DICOM RTPlan file
  /// </summary>
  public class DicomPlanPopulator : IPopulator
  {
    /// <summary>
    /// Construct an instance of the DicomPlanPopulator class
    /// </summary>
    /// <param name="_data_model">The Data Model to populate</param>
    /// <param name="_data_factory">The DataFactory to use</param>
    /// <param name="_object_map">The ObjectMap for creating / retrieving custom objects</param>
    public DicomPlanPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
    {
      DataModel = _data_model;
      DataFactory = _data_factory;
      ObjectMap = _object_map;
      PopulatorFactory = _populator_factory;
    }

    /// <summary>
    /// Gets or sets the DataFactory
    /// </summary>
    public IDataFactory DataFactory
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets or sets the DataModel
    /// </summary>
    public IDataModel DataModel
    {
      get;
      private set;
    }


    /// <summary>
    /// Gets or sets the ObjectMap
    /// </summary>
    public IObjectMap ObjectMap
    {
      get;
      private set;
    }

    /// <summary>
    /// Gets or sets the PopulatorFactory
    /// </summary>
    private IDicomPopulatorFactory PopulatorFactory
    {
      get;
      set;
    }

    /// <summary>
    /// Processes a data object
    /// </summary>
    /// <param name="_object">The data object</param>
    /// <param name="_object_to_populate">object to populate</param>
    /// <returns>class containing populated values</returns>
    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicom_object = _object as IDicomObject;
      if (dicom_object == null)
        return null;

      return Process(dicom_object, _object_to_populate);
    }

    /// <summary>
    /// Maps the DICOM brachy treatment type text to the enum. A missing value gives Unspecified,
    /// while any unrecognised text, including empty or lower-case text, gives Unknown, which
    /// GetPlanType still counts as brachy.
    /// </summary>
    internal BrachyTreatmentType String2BrachyTreatmentType(string _type)
    {
      if (_type == null)
        return BrachyTreatmentType.Unspecified;

      switch (_type)
      {
        case "MANUAL":
          return BrachyTreatmentType.Manual;
        case "HDR":
          return BrachyTreatmentType.HighDoseBrachy;
        case "MDR":
          return BrachyTreatmentType.MediumDoseBrachy;
        case "LDR":
          return BrachyTreatmentType.LowDoseBrachy;
        case "PDR":
          return BrachyTreatmentType.PulsedBrachy;
        default:
          return BrachyTreatmentType.Unknown;
      }
    }

    /// <summary>
    /// Classifies a plan from two flags: a brachy type other than Unspecified, and HasBeams.
    /// Exactly one flag set gives Brachy or External; both or neither gives Undefined, and a null
    /// plan gives null_type.
    /// </summary>
    internal PlanType GetPlanType(IPlan _plan)
    {
      if (_plan == null)
        return PlanType.null_type;

      bool isBrachy = _plan.BrachyTreatmentType != BrachyTreatmentType.Unspecified;
      bool isEBeams = _plan.HasBeams;

      if (isBrachy && !isEBeams)
        return PlanType.Brachy;
      if (isEBeams && !isBrachy)
        return PlanType.External;

      return PlanType.Undefined;
    }

    /// <summary>
    /// Returns null_type unless PlanType is already External, so it must run after PlanType is
    /// assigned.
    /// </summary>
    public ExternalSubtype GetPlanExternalSubtype(IPlan _plan)
    {
      if (_plan == null || _plan.PlanType != PlanType.External)
        return ExternalSubtype.null_type;

      bool has_ion = false;
      bool has_electron = false;
      bool has_proton = false;
      bool has_photon = false;

      int number_of_beams = _plan.NumberOfBeams;
      // Collects which radiation kinds occur across all beams. A beam whose type is null_type or
      // Undefined ends the scan at once with Undefined, and enum values not listed here are
      // ignored.
      for (int i = 0; i < number_of_beams; i++)
      {
        switch (_plan.GetBeam(i).RadiationType)
        {
          case RadiationType.Electron:
            has_electron = true;
            break;
          case RadiationType.Proton:
            has_proton = true;
            break;
          case RadiationType.Photon:
            has_photon = true;
            break;
          case RadiationType.Ion:
            has_ion = true;
            break;
          case RadiationType.null_type:
          case RadiationType.Undefined:
            return ExternalSubtype.Undefined;
        }
      }

      // A single kind gives that kind, and photon with electron gives PhotonElectron. Any other
      // mix, such as photon with proton, or no beams at all, falls through to Undefined.
      if (has_electron && !has_proton && !has_photon && !has_ion)
        return ExternalSubtype.Electron;
      if (!has_electron && has_proton && !has_photon && !has_ion)
        return ExternalSubtype.Proton;
      if (!has_electron && !has_proton && has_photon && !has_ion)
        return ExternalSubtype.Photon;
      if (!has_electron && !has_proton && !has_photon && has_ion)
        return ExternalSubtype.Ion;
      if (has_electron && !has_proton && has_photon && !has_ion)
        return ExternalSubtype.PhotonElectron;

      return ExternalSubtype.Undefined;
    }

    /// <summary>
    /// Processes a data object
    /// </summary>
    /// <param name="_object">The data object</param>
    /// <param name="_object_to_populate">object to populate</param>
    /// <returns>class containing populated values</returns>
    private object Process(IDicomObject _object, object _object_to_populate)
    {
      string plan_uid = _object.UID;
      // A plan supplied by the caller is filled in place; otherwise the object map supplies the
      // plan for this UID.
      IPlan plan = _object_to_populate as IPlan;
      if (plan == null)
        plan = ObjectMap.GetPlanReference(plan_uid, DataFactory);

      // A plan already marked defined is returned unchanged, so a second file with the same UID
      // does not overwrite it. A plan without a completeness interface is always repopulated.
      if (plan.CompletenessStateInterface != null && plan.CompletenessStateInterface.CompletenessState == CompletenessStateType.defined)
        return plan;

      plan.RegisterSourceNotification();

      plan.Modality = _object.Get<string>(TagType.Modality, 0);
      plan.Name = _object.Get<string>(TagType.RTPlanName, 0);
      plan.Label = _object.Get<string>(TagType.RTPlanLabel, 0);
      plan.Description = _object.Get<string>(TagType.RTPlanDescription, 0);
      plan.PlanIntent = _object.Get<string>(TagType.PlanIntent, 0);
      plan.BrachyTreatmentType = String2BrachyTreatmentType(_object.Get<string>(TagType.BrachyTreatmentType, 0));

      IPopulator patient_populator = PopulatorFactory.CreateDicomPatientPopulator(DataModel, DataFactory);
      // The patient comes from the tags of this same plan object, and the plan is then added to
      // that patient's objects.
      plan.Patient = patient_populator.Process(_object, null) as IPatient;
      plan.Patient.AddObject(plan);

      // The series is resolved only when the object carries a SeriesInstanceUID. A null series
      // populator or a null result leaves plan.Series unset.
      if (_object.Get<string>(TagType.SeriesInstanceUID, 0) != null)
      {
        IPopulator series_populator = PopulatorFactory.CreateDicomSeriesPopulator(DataModel, DataFactory, ObjectMap, PopulatorFactory);
        ISeries series = series_populator?.Process(_object, null) as ISeries;
        if (series != null)
        {
          plan.Series = series;
          DataModel.AddSeries(plan.Series);
          plan.Series.AddObject(plan);
        }
      }

      // Beams
      plan.HasBeams = _object.Contains(TagType.BeamSequence) || _object.Contains(TagType.IonBeamSequence);
      if (plan.HasBeams)
      {
        // BeamSequence wins: the ion sequence is read only when BeamSequence is empty, so a plan
        // carrying both gets only its conventional beams.
        List<IDicomObject> beam_sequence = _object.GetSequence(TagType.BeamSequence);
        if (beam_sequence.Count == 0)
        {
          beam_sequence = _object.GetSequence(TagType.IonBeamSequence);
        }
        List<IBeam> beams = new List<IBeam>();
        IPopulator beam_populator = PopulatorFactory.CreateDicomBeamPopulator(plan, DataFactory, ObjectMap, PopulatorFactory);
        // Beams whose population returns null are dropped, and the rest are applied in sequence
        // order in one call.
        foreach (IDicomObject item in beam_sequence)
        {
          IBeam beam = beam_populator.Process(item, null) as IBeam;
          if (beam != null)
          {
            beams.Add(beam);
          }
        }
        plan.ApplyBeams(beams);
      }

      // Application Setups
      List<IDicomObject> application_setup_sequence = _object.GetSequence(TagType.ApplicationSetupSequence);
      List<IApplicationSetup> application_setups = new List<IApplicationSetup>();
      // ApplyApplicationSetups is called only for a non-empty sequence, and setups that fail to
      // populate are left out.
      if (application_setup_sequence.Count() > 0)
      {
        IPopulator application_setup_populator = PopulatorFactory.CreateDicomApplicationSetupPopulator(plan, DataFactory, ObjectMap, PopulatorFactory);
        foreach (IDicomObject item in application_setup_sequence)
        {
          IApplicationSetup application_setup = application_setup_populator.Process(item, null) as IApplicationSetup;
          if (application_setup != null)
          {
            application_setups.Add(application_setup);
          }
        }
        plan.ApplyApplicationSetups(application_setups);
      }

      string structSetRef;
      string classUid;
      // When a referenced structure set UID is found, the plan points at the object map's entry
      // for that UID and keeps the UID. Otherwise only the StructureSet link is cleared.
      if (_object.GetDicomReferencedSOP_UID(TagType.ReferencedStructureSetSequence, out structSetRef, out classUid))
      {
        IStructureSet structSet = ObjectMap.GetStructuresetReference(structSetRef, DataFactory);
        plan.StructureSet = structSet;
        plan.StructureSetUID = structSetRef;
      }
      else
      {
        plan.StructureSet = null;
      }

      string for_uid = _object.Get<string>(TagType.FrameOfReferenceUID, 0);
      // The frame of reference is fetched from the object map even when the UID tag is missing,
      // and its UID is then set from the tag.
      IFrameOfReference frame_of_reference = ObjectMap.GetFORReference(for_uid, DataFactory);
      frame_of_reference.FrameOfReferenceUID = for_uid;
      plan.FOR = frame_of_reference;

      IPopulator approval_populator = PopulatorFactory.CreateDicomApprovalModulePopulator(DataFactory);
      plan.ApprovalModule = approval_populator.Process(_object, null) as IApprovalModule;

      // Each date and time pair is merged into one value by the shared helper.
      plan.PlanDateTime = PopUsuals.DateTimeFromDicomObject(_object, TagType.RTPlanDate, TagType.RTPlanTime);
      plan.CreationDateTime = PopUsuals.DateTimeFromDicomObject(_object, TagType.InstanceCreationDate, TagType.InstanceCreationTime);

      if (plan.CompletenessStateInterface != null)
        plan.CompletenessStateInterface.CompletenessState = CompletenessStateType.defined;

      plan.PlanType = GetPlanType(plan);
      plan.ExternalSubtype = GetPlanExternalSubtype(plan);

      return plan;

    }

  }
}
