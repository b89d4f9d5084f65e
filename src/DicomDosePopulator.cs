/*
 * Fills a dose object from a DICOM RT dose object and links it to its frame of reference, patient,
 * plans, series and, for a single-beam dose, a beam. Process uses the passed object when it is an
 * IDose; otherwise it asks the object map for the dose by SOP instance UID. It returns early when
 * that dose is already complete. Scalar fields and geometry come first, then the patient, the plan
 * references chosen by summation type, and the series. The dose is marked complete before it is
 * attached to each referenced plan under that plan's lock.
 */
namespace Pop {
  using BLCommon;
  using DM;
  using MathNet.Spatial.Euclidean;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Usuals;

  public class DicomDosePopulator : IPopulator {
    // ----------  Constructors  ----------

    public DicomDosePopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory) {
      this.DataModel = _data_model;
      this.DataFactory = _data_factory;
      this.ObjectMap = _object_map;
      this.PopulatorFactory = _populator_factory;
    }



    // ----------  Properties  ----------

    public IDataFactory DataFactory { get; private set; }

    public IDataModel DataModel { get; private set; }

    public IObjectMap ObjectMap { get; private set; }



    // ----------  Public methods  ----------

    public object Process(IObject _object, object _object_to_populate) {
      if (!(_object is IDicomObject dicom_object)) {
        return null;
      }

      return this.Process(dicom_object, _object_to_populate);
    }



    // ----------  Private properties  ----------

    private IDicomPopulatorFactory PopulatorFactory { get; set; }



    // ----------  Private methods  ----------

    private object Process(IDicomObject _object, object _object_to_populate) {
      string instance_uid = _object.UID;

      // A caller-supplied dose takes precedence over the one in the object map.
      IDose result = _object_to_populate as IDose;

      if (result == null) {
        result = this.ObjectMap.GetDoseReference(instance_uid, this.DataFactory);
      }

      // Dose already processed.
      if (result.CompletenessStateInterface != null && result.CompletenessStateInterface.CompletenessState == CompletenessStateType.Complete) {
        return result;
      }

      result.RegisterSourceNotification();
      result.Modality = _object.Get<string>(TagType.Modality, 0);
      result.DoseType = _object.Get<string>(TagType.DoseType, 0);
      result.DoseComment = _object.Get<string>(TagType.DoseComment, 0);

      string summation_type = _object.Get<string>(TagType.DoseSummationType, 0);

      result.DoseSummationType = this.SummationTypeConverter(summation_type);

      result.CreationDateTime = PopUsuals.DateTimeFromDicomObject(_object, TagType.InstanceCreationDate, TagType.InstanceCreationTime);

      string uid = _object.Get<string>(TagType.FrameOfReferenceUID, 0);

      // The frame of reference is looked up by UID, and the UID is then written back onto it.
      IFrameOfReference frame_of_reference = this.ObjectMap.GetFORReference(uid, this.DataFactory);

      frame_of_reference.FrameOfReferenceUID = uid;
      result.FOR = frame_of_reference;
      result.Position = new Point3D(_object.Get<double>(TagType.ImagePositionPatient, 0), _object.Get<double>(TagType.ImagePositionPatient, 1), _object.Get<double>(TagType.ImagePositionPatient, 2));

      // The first three orientation values give the row direction and the next three the column
      // direction. A zero-length vector leaves that direction unset, and a missing tag leaves both
      // unset.
      if (_object.Contains(TagType.ImageOrientationPatient)) {
        double x0 = _object.Get<double>(TagType.ImageOrientationPatient, 0);
        double y0 = _object.Get<double>(TagType.ImageOrientationPatient, 1);
        double z0 = _object.Get<double>(TagType.ImageOrientationPatient, 2);
        var image_orientation_row = new Vector3D(x0, y0, z0);

        if (image_orientation_row.Length > 0) {
          result.OrientationRow = UnitVector3D.Create(x0, y0, z0);
        }

        double x1 = _object.Get<double>(TagType.ImageOrientationPatient, 3);
        double y1 = _object.Get<double>(TagType.ImageOrientationPatient, 4);
        double z1 = _object.Get<double>(TagType.ImageOrientationPatient, 5);
        var image_orientation_column = new Vector3D(x1, y1, z1);

        if (image_orientation_column.Length > 0) {
          result.OrientationColumn = UnitVector3D.Create(x1, y1, z1);
        }
      }

      result.Colums = _object.Get<int>(TagType.Columns, 0);
      result.Rows = _object.Get<int>(TagType.Rows, 0);
      result.PixelSpacingRow = _object.Get<double>(TagType.PixelSpacing, 0);
      result.PixelSpacingColumn = _object.Get<double>(TagType.PixelSpacing, 1);

      // Without the tag, the dose keeps whatever scaling it already had.
      if (_object.Contains(TagType.DoseGridScaling)) {
        result.DoseGridScaling = _object.Get<double>(TagType.DoseGridScaling, 0);
      }

      result.Units = this.DoseUnitsConverter(_object.Get<string>(TagType.DoseUnits, 0));
      int number_frames = _object.Get<int>(TagType.NumberOfFrames, 0);

      // Frame offsets are read only when the frame increment pointer names Grid Frame Offset
      // Vector, and NumberOfFrames sets how many values are read.
      if (_object.Get<TagType>(TagType.FrameIncrementPointer, 0) == TagType.GridFrameOffsetVector) {
        var grid_frame_offset_vector = new List<double>();

        for (int i = 0; i < number_frames; i++) {
          grid_frame_offset_vector.Add(_object.Get<double>(TagType.GridFrameOffsetVector, i));
        }

        var applied_grid_frame_offset = new List<double>();


        // If neither case in GetGridFrameOffset applies, the applied vector is empty.
        foreach (double? frame in this.GetGridFrameOffset(grid_frame_offset_vector, result.Position, result.OrientationRow, result.OrientationColumn)) {
          applied_grid_frame_offset.Add((double)frame);
        }

        result.ApplyGridFrameOffsetVector(applied_grid_frame_offset);
      }

      // Construct Patient
      IPopulator populator = this.PopulatorFactory.CreateDicomPatientPopulator(this.DataModel, this.DataFactory);

      // The patient populator reads the same dose object, and the dose registers itself with the
      // patient that comes back.
      result.Patient = populator.Process(_object, null) as IPatient;
      result.Patient.AddObject(result);

      // Construct Plan 
      this.ProcessReferencedRTPlanSequence(result, result.DoseSummationType, _object);

      // Construct Series 
      populator = this.PopulatorFactory.CreateDicomSeriesPopulator(this.DataModel, this.DataFactory, this.ObjectMap, this.PopulatorFactory);

      // A series is built only when Series Instance UID is present; it is then linked both ways
      // and added to the data model.
      if (_object.Get<string>(TagType.SeriesInstanceUID, 0) != null) {
        var series = populator?.Process(_object, null) as ISeries;

        if (series != null) {
          result.Series = series;
          result.Series?.AddObject(result);
          this.DataModel.AddSeries(result.Series);
        }
      }

      // Marked complete before plan linking, so a later call that reaches this dose object returns
      // at the completeness check.
      if (result.CompletenessStateInterface != null) {
        result.CompletenessStateInterface.CompletenessState = CompletenessStateType.Complete;
      }

      // Each referenced plan gets the dose; a multi-plan dose names several.
      foreach (var plan in result.Plans.Where(referenced_plan => referenced_plan != null)) {
        // Only a beam dose naming exactly one beam and one plan is also added to that beam, and
        // Plans.Count == 1 limits this to one pass. Example: BEAM with referenced beam 3 attaches
        // the dose to beam 3 of its single plan.
        if (result.DoseSummationType == SummationType.Beam && result.BeamNumbers.Count == 1 && result.Plans.Count == 1) {
          this.ObjectMap.GetBeamReference(result.GetPlan(), result.BeamNumbers.First(), this.DataFactory).AddDose(result);
        }

        lock (plan) {
          var plan_state = plan.CompletenessStateInterface;

          // The dose's patient is copied only onto a plan whose state is still Undefined; plans in
          // other states, or with no state interface, keep their patient.
          if (plan_state != null && plan_state.CompletenessState == CompletenessStateType.Undefined) {
            plan.Patient = result.Patient;
          }

          // Adding under the plan lock serializes this with other work that locks the same plan.
          plan.AddDose(result);

          this.DataModel.AddPlan(plan);
        }
      }

      return result;
    }

    /// <summary>
    /// When the first offset equals position Z and the orientation is axial, offsets are treated as
    /// absolute z values. Each becomes its signed distance from the image plane, whose normal is
    /// row × column = (0,0,1). Example: position Z -100 and offsets -100, -97.5, -95 give 0, 2.5,
    /// 5. Offsets starting at 0 pass through unchanged, and any other first value yields nothing.
    /// </summary>
    private IEnumerable<double?> GetGridFrameOffset(List<double> _offsets, Point3D _position, UnitVector3D _orientation_row, UnitVector3D _orientation_column) {
      if (_offsets == null) {
        yield return null;
      }

      foreach (var offset in _offsets) {
        // The test uses the first offset on every pass, so all offsets take the same branch.
        if (_offsets.ElementAt(0) == _position.Z && _orientation_row == UnitVector3D.Create(1, 0, 0) && _orientation_column == UnitVector3D.Create(0, 1, 0)) {
          var orientation = _orientation_row.CrossProduct(_orientation_column);
          var plane = new Plane(_position, orientation);
          Point3D point = new Point3D(_position.X, _position.Y, offset);
          yield return plane.SignedDistanceTo(point);
        } else if (_offsets.ElementAt(0) == 0) {
          yield return offset;
        }
      }
    }

    /// <summary>
    /// Exact, case-sensitive match: null gives Undefined and unlisted text gives Unknown. The
    /// result selects how plan references are handled below.
    /// </summary>
    private SummationType SummationTypeConverter(string _summation_type) {
      if (_summation_type == null) {
        return SummationType.Undefined;
      }

      switch (_summation_type) {
        case "PLAN":
          return SummationType.Plan;

        case "MULTI_PLAN":
          return SummationType.MultiPlan;

        case "FRACTION":
          return SummationType.Fraction;

        case "BEAM":
          return SummationType.Beam;

        case "BRACHY":
          return SummationType.Brachy;

        case "FRACTION_SESSION":
          return SummationType.FractionSession;

        case "BEAM_SESSION":
          return SummationType.BeamSession;

        case "BRACHY_SESSION":
          return SummationType.BrachySession;

        case "CONTROL_POINT":
          return SummationType.ControlPoint;

        case "RECORD":
          return SummationType.Record;

        default:
          return SummationType.Unknown;
      }
    }

    /// <summary>
    /// A null or unlisted string falls to the default and gives Unknown.
    /// </summary>
    private DoseUnits DoseUnitsConverter(string _dose_units) {
      switch (_dose_units) {
        case "GY":
          return DM.DoseUnits.Gy;

        case "RELATIVE":
          return DoseUnits.Relative;

        default:
          return DoseUnits.Unknown;
      }
    }

    /// <summary>
    /// PLAN and the fraction, beam, brachy, session and control point types accept exactly one
    /// referenced plan, and the latter types also read its fraction group. MULTI_PLAN takes every
    /// referenced plan and Unknown takes any it finds. Undefined has no case, so a dose without a
    /// summation type gets no plans here.
    /// </summary>
    private void ProcessReferencedRTPlanSequence(IDose _dose, SummationType _summation_type, IDicomObject _object) {
      List<IDicomObject> referenced_rt_plan_sequence = _object.GetSequence(TagType.ReferencedRTPlanSequence);

      switch (_summation_type) {
        case SummationType.Plan:
          if (referenced_rt_plan_sequence.Count == 1) {
            this.ApplyPlans(referenced_rt_plan_sequence, _dose);
          }
          break;

        case SummationType.Fraction:
        case SummationType.Beam:
        case SummationType.Brachy:
        case SummationType.FractionSession:
        case SummationType.BeamSession:
        case SummationType.BrachySession:
        case SummationType.ControlPoint:
          if (referenced_rt_plan_sequence.Count == 1) {
            this.ApplyPlans(referenced_rt_plan_sequence, _dose);
            this.ProcessReferencedFractionGroupSequence(_dose, _summation_type, referenced_rt_plan_sequence[0]);
          }
          break;

        case SummationType.Record:
          if (referenced_rt_plan_sequence.Count == 1) {
            IDicomObject plan_sequence = referenced_rt_plan_sequence[0];

            this.ReferencedBeamSequenceForRecordSequence(_dose, plan_sequence);
          }
          break;
        case SummationType.Unknown: {
          // With no references, an Unknown dose still gets one plan under a newly generated UID,
          // so the plan linking in Process has something to attach to.
          if (referenced_rt_plan_sequence.Count > 0) {
            this.ApplyPlans(referenced_rt_plan_sequence, _dose);
          } else {
            string plan_uid = this.PopulatorFactory.CreatePopulatorTools().GenerateUID(ObjectType.PLAN);
            var plan = this.ObjectMap.GetPlanReference(plan_uid, this.DataFactory);

            _dose.ApplyPlans(new List<IPlan> { plan });
            _dose.ApplyReferencedPlanUIDsVector(new List<string> { plan_uid });
          }
        }
        break;
        case SummationType.MultiPlan:
          this.ApplyPlans(referenced_rt_plan_sequence, _dose);
          break;
      }
    }

    /// <summary>
    /// Builds the plan and UID lists in the same order, one entry per reference. A reference
    /// without a UID adds a null plan and a null UID, and Process skips null plans when attaching
    /// the dose.
    /// </summary>
    private void ApplyPlans(List<IDicomObject> _dicom_objects, IDose _dose) {
      List<IPlan> applied_plans = new List<IPlan>();
      List<string> applied_plans_UIDs = new List<string>();

      foreach (var referenced_Plan_Sequence in _dicom_objects) {
        string instanceUID = referenced_Plan_Sequence.Get<string>(TagType.ReferencedSOPInstanceUID, 0);
        IPlan plan = this.GetPlanFromReferencedSequence(instanceUID);

        applied_plans.Add(plan);
        applied_plans_UIDs.Add(instanceUID);
      }

      _dose.ApplyPlans(applied_plans);
      _dose.ApplyReferencedPlanUIDsVector(applied_plans_UIDs);
    }

    private IPlan GetPlanFromReferencedSequence(string _instanceUID) {
      if (_instanceUID != null) {
        return this.ObjectMap.GetPlanReference(_instanceUID, this.DataFactory);
      }
      return null;
    }

    /// <summary>
    /// Only a single referenced fraction group is used; none or several leave the fraction group
    /// number and beam numbers unset.
    /// </summary>
    private void ProcessReferencedFractionGroupSequence(IDose _dose, SummationType _summation_type, IDicomObject _object) {
      List<IDicomObject> referenced_Fraction_Group_Sequence = _object.GetSequence(TagType.ReferencedFractionGroupSequence);

      if (referenced_Fraction_Group_Sequence.Count != 1) {
        return;
      }

      IDicomObject subObject = referenced_Fraction_Group_Sequence[0];
      int referenced_Fraction_Group_Number = subObject.Get<int>(TagType.ReferencedFractionGroupNumber, 0);

      _dose.FractionGroupNumber = referenced_Fraction_Group_Number;

      if (_summation_type == SummationType.Brachy || _summation_type == SummationType.BrachySession) {
        this.ReferencedBrachyApplicationSetupSequence(_dose, subObject);
      } else {
        this.ProcessReferencedBeamSequence(_dose, subObject);
      }
    }

    /// <summary>
    /// Beam numbers keep sequence order, duplicates included; an empty sequence applies an empty
    /// list.
    /// </summary>
    private void ProcessReferencedBeamSequence(IDose _dose, IDicomObject _object) {
      List<IDicomObject> referenced_beam_sequence = _object.GetSequence(TagType.ReferencedBeamSequence);
      List<int> applied_beam_numbers = new List<int>();

      foreach (var referencedBeamSequence in referenced_beam_sequence) {
        int referencedBeamNumber = referencedBeamSequence.Get<int>(TagType.ReferencedBeamNumber, 0);

        applied_beam_numbers.Add(referencedBeamNumber);
      }

      _dose.ApplyBeamNumbers(applied_beam_numbers);
    }

    private void ReferencedBrachyApplicationSetupSequence(IDose _dose, IDicomObject _object) {
    }

    private void ReferencedBeamSequenceForRecordSequence(IDose _dose, IDicomObject _object) {
    }
  }
}
