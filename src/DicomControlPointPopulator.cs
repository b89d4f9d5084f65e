/*
 * Turns one DICOM control point item into a new control point for a given beam. It sets the index,
 * the rotation direction, and the nullable gantry angle and cumulative meterset weight, then adds
 * beam limiting device positions resolved against the devices already applied to that beam.
 */
namespace Pop {
  using DM;
  using System;

  public class DicomControlPointPopulator : IControlPointPopulator {
    // ----------  Constructors  ----------

    public DicomControlPointPopulator(IBeam _beam, IDataFactory _data_factory, IDicomPopulatorFactory _populator_factory) {
      this.Beam = _beam;
      this.DataFactory = _data_factory;
      this.PopulatorFactory = _populator_factory;
    }



    // ----------  Properties  ----------

    public IBeam Beam { get; }

    public IDataFactory DataFactory { get; }

    public IDataModel DataModel => null;

    public IObjectMap ObjectMap => null;



    // ----------  Public methods  ----------

    public object Process(IObject _object, object _object_to_populate) {
      if (!(_object is IDicomObject dicom_object)) {
        return null;
      }

      return this.Process(dicom_object);
    }

    public object Process(IDicomObject _object) {
      IControlPoint control_point = this.DataFactory.CreateControlPoint();

      control_point.ControlPointIndex = _object.Get<int>(TagType.ControlPointIndex, 0);
      control_point.ControlPointGantryRotationDirection = GantryRotationDirectionConverter(_object.Get<string>(TagType.GantryRotationDirection, 0));

      // An absent tag leaves the value null, which GetBeamTechniqueType reads as no change in
      // weight and as no gantry motion.
      if (_object.Contains(TagType.GantryAngle)) {
        control_point.GantryAngle = _object.Get<double>(TagType.GantryAngle, 0);
      } else
        control_point.GantryAngle = null;

      if (_object.Contains(TagType.CumulativeMetersetWeight)) {
        control_point.CumulativeMetersetWeight = _object.Get<double>(TagType.CumulativeMetersetWeight, 0);
      } else
        control_point.CumulativeMetersetWeight = null;

      if (control_point.CompletenessStateInterface != null) {
        control_point.CompletenessStateInterface.CompletenessState = CompletenessStateType.Complete;
      }

      // Needs Beam.BeamLimitingDevices to be set already, which the beam populator does before it
      // creates this populator.
      var populator = this.PopulatorFactory.CreateDicomBeamLimitingDevicePositionPopulator(this.Beam.BeamLimitingDevices, this.DataFactory);

      foreach (var sub_object in _object.GetSequence(TagType.BeamLimitingDevicePositionSequence)) {
        var data_object = populator.Process(sub_object, null) as IBeamLimitingDevicePosition;

        // Positions the populator cannot build are skipped.
        if (data_object != null) {
          control_point.AddBeamLimitingDevicePosition(data_object);
        }
      }

      return control_point;
    }



    // ----------  Private properties  ----------

    private IDicomPopulatorFactory PopulatorFactory { get; }



    // ----------  Private methods  ----------

    private GantryRotationDirection GantryRotationDirectionConverter(string _gantry_rotation_direction) {
      if (_gantry_rotation_direction == null) {
        return GantryRotationDirection.Undefined;
      }

      switch (_gantry_rotation_direction) {
        case "CC":
          return GantryRotationDirection.CounterClockwise;

        case "CW":
          return GantryRotationDirection.Clockwise;

        case "NONE":
          return GantryRotationDirection.None;

        default:
          return GantryRotationDirection.Unknown;
      }
    }
  }
}
