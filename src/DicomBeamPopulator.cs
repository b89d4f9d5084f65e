/*
 * Builds a beam from one DICOM beam item and classifies its delivery technique from its control
 * points. Process requests the beam for the current plan and beam number from the object map and
 * fills its identity and type fields. It applies beam limiting devices before control points,
 * because the control point populator reads the beam's devices to build each point's positions.
 * GetBeamTechniqueType runs only once the control points are applied, and then the beam is marked
 * complete. All of this happens while a lock on the beam object is held.
 */
namespace Pop {
  using DM;
  using System;
  using System.Collections.Generic;
  using Usuals;

  public class DicomBeamPopulator : IBeamPopulator {
    // ----------  Constructors  ----------

    public DicomBeamPopulator(IPlan _plan, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory) {
      this.DataFactory = _data_factory;
      this.ObjectMap = _object_map;
      this.Plan = _plan;
      this.PopulatorFactory = _populator_factory;
    }



    // ----------  Properties  ----------

    public IPlan Plan { get; private set; }

    public IDataFactory DataFactory { get; private set; }

    /// <summary>
    /// Always null; results go into the beam from the object map, not into a data model.
    /// </summary>
    public IDataModel DataModel => null;

    public IObjectMap ObjectMap { get; set; }




    // ----------  Public methods  ----------

    public object Process(IObject _object, object _object_to_populate) {
      // Anything other than a DICOM object yields null, and the object to populate is ignored.
      if (!(_object is IDicomObject dicom_object)) {
        return null;
      }

      return this.Process(dicom_object);
    }

    /// <summary>
    /// Classifies delivery in two passes over control points read by keys 0 to Count-1. The first
    /// pass decides whether the gantry moves while the meterset weight changes (within MU) or while
    /// it stays put (between MU). The second pass does the same for beam limiting device positions.
    /// Example: two points at 180 and 200 degrees with weights 0 and 1 and unchanged leaves set
    /// only gantry-within, so the result is VMATConstantDoseRate.
    /// </summary>
    public BeamTechniqueType GetBeamTechniqueType(IBeam _beam) {
      // A missing beam type gives Unknown, but an unrecognised one (DicomBeamType.Unknown) still
      // goes on to classification.
      if (_beam == null || _beam.BeamType == DicomBeamType.Undefined) {
        return BeamTechniqueType.Unknown;
      }

      IReadOnlyDictionary<int, IControlPoint> control_points = _beam.ControlPoints;

      // One control point, or none, cannot show any motion.
      if (_beam.ControlPoints.Count < 2) {
        return BeamTechniqueType.Static;
      }

      bool gantry_moves_within_mu = false;
      bool gantry_moves_between_mu = false;
      bool leaves_move_within_mu = false;
      bool leaves_move_between_mu = false;

      double previous_cum_mu = 0;
      double previous_gantry_angle = 0;

      if (control_points[0].CumulativeMetersetWeight != null) {
        previous_cum_mu = (double)control_points[0].CumulativeMetersetWeight;
      }


      if (control_points[0].GantryAngle != null) {
        previous_gantry_angle = (double)control_points[0].GantryAngle;
      }


      for (int i = 1; i < control_points.Count; i++) {
        var current_cp = control_points[i];
        if (current_cp == null) continue;

        bool start_or_end_mu = false;
        bool gantry_moves_now = true;

        // The default of "moving" is cleared by the first control point's rotation direction, not
        // the current one. With CW, CC or an unrecognised direction there, every later point with
        // a non-null angle counts as gantry motion, even when the angle is unchanged.
        var rotation_direction = control_points[0].ControlPointGantryRotationDirection;
        if (rotation_direction == GantryRotationDirection.Undefined) {
          gantry_moves_now = false;
        }

        if (rotation_direction == GantryRotationDirection.None) {
          gantry_moves_now = false;
        }

        // A changed weight marks this step as delivering dose; a null weight counts as no change
        // and keeps the previous baseline.
        if (current_cp.CumulativeMetersetWeight != null) {
          if (current_cp.CumulativeMetersetWeight != previous_cum_mu) {
            previous_cum_mu = (double)current_cp.CumulativeMetersetWeight;
            start_or_end_mu = true;
          }
        }

        // A changed angle forces motion on and becomes the new baseline; a null angle forces it
        // off and leaves the baseline where it was.
        if (current_cp.GantryAngle != null) {
          if (current_cp.GantryAngle != previous_gantry_angle) {
            previous_gantry_angle = (double)current_cp.GantryAngle;
            gantry_moves_now = true;
          }
        } else {
          gantry_moves_now = false;
        }

        if (gantry_moves_now) {
          if (start_or_end_mu) {
            gantry_moves_within_mu = true;
          } else {
            gantry_moves_between_mu = true;
          }
        }
      }

      // Rewinds the meterset baseline that the first pass advanced, so the leaf pass sees the same
      // MU steps. If the first weight is null, the baseline stays where the first pass ended.
      if (control_points[0].CumulativeMetersetWeight != null) {
        previous_cum_mu = (double)control_points[0].CumulativeMetersetWeight;
      }

      // Holds the positions last seen for each device, seeded from the first control point; a
      // device absent from a later point keeps its older position.
      var prev_positions = new Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition>(control_points[0].BeamLimitingDevicePositions.Count);

      foreach (var device in control_points[0].BeamLimitingDevicePositions) {
        prev_positions.Add(device.Key, device.Value);
      }

      for (int i = 1; i < control_points.Count; i++) {
        var current_cp = control_points[i];
        if (current_cp == null) continue;
        bool start_or_end_mu = false;

        if (current_cp.CumulativeMetersetWeight != null) {
          if (current_cp.CumulativeMetersetWeight != previous_cum_mu) {
            previous_cum_mu = (double)current_cp.CumulativeMetersetWeight;
            start_or_end_mu = true;
          }
        }

        if (start_or_end_mu) {
          if (!leaves_move_within_mu) {
            if (!SameLimitingDevice(current_cp, prev_positions)) {
              leaves_move_within_mu = true;
            }
          }
        } else {
          if (!leaves_move_between_mu) {
            if (!SameLimitingDevice(current_cp, prev_positions)) {
              leaves_move_between_mu = true;
            }
          }
        }

        // Replaces each device's remembered position with this point's, by removing and re-adding
        // the key.
        foreach (var device in current_cp.BeamLimitingDevicePositions) {
          IBeamLimitingDevicePosition existing;

          if (prev_positions.TryGetValue(device.Key, out existing)) {
            prev_positions.Remove(device.Key);
          }
          prev_positions.Add(device.Key, device.Value);
        }

        // Motion of both leaves and gantry within MU settles the result, so the loop stops early.
        if (leaves_move_within_mu && gantry_moves_within_mu) {
          return BeamTechniqueType.DynamicWithGantryMovementWithinMU;
        }
      }

      // Two control points with no leaf motion during dose give Static, or VMATConstantDoseRate if
      // the gantry turns during dose. Leaf motion between MU does not count here: two points with
      // equal weights and different leaves return Static.
      if (control_points.Count == 2 && !leaves_move_within_mu) {
        if (!gantry_moves_within_mu) {
          return BeamTechniqueType.Static;
        }
        return BeamTechniqueType.VMATConstantDoseRate;
      }

      // Only leaf motion, no gantry motion, is classed as IMS; with no motion at all the beam is
      // Static, whatever the number of control points.
      if (!gantry_moves_between_mu && !gantry_moves_within_mu) {
        return leaves_move_within_mu || leaves_move_between_mu ? BeamTechniqueType.IMS : BeamTechniqueType.Static;
      }
      // Every remaining case with gantry motion lands here, for example three or more points with
      // a turning gantry and fixed leaves.
      return BeamTechniqueType.DynamicWithGantryMovementWithinMU;
    }



    // ----------  Private properties  ----------

    private IDicomPopulatorFactory PopulatorFactory { get; }

    // ----------  Private methods  ----------

    private object Process(IDicomObject _object) {
      int beam_number = _object.Get<int>(TagType.BeamNumber, 0);

      // The beam is requested from the object map by plan and number rather than created here. The
      // lock below serializes work on that object with any other code that locks it.
      IBeam result = this.ObjectMap.GetBeamReference(this.Plan, beam_number, this.DataFactory);

      lock (result) {
        result.BeamNumber = beam_number;
        result.BeamName = _object.Get<string>(TagType.BeamName, 0);
        result.BeamDescription = _object.Get<string>(TagType.BeamDescription, 0);
        result.RadiationType = String2RadiationTypeConverter(_object.Get<string>(TagType.RadiationType, 0));
        result.BeamType = String2DicomBeamTypeConverter(_object.Get<string>(TagType.BeamType, 0));

        List<IDicomObject> beam_limiting_device_sequence = _object.GetSequence(TagType.BeamLimitingDeviceSequence);
        List<IBeamLimitingDevice> beam_limiting_devices = new List<IBeamLimitingDevice>();

        IPopulator populator = this.PopulatorFactory.CreateDicomBeamLimitingDevicePopulator(this.DataFactory);

        foreach (var device in beam_limiting_device_sequence) {
          // Items the device populator does not turn into an IBeamLimitingDevice are dropped.
          var limiting_device = populator.Process(device, null) as IBeamLimitingDevice;

          if (limiting_device != null) {
            beam_limiting_devices.Add(limiting_device);
          }
        }

        // Devices must be on the beam before control points are populated, because the control
        // point populator created next hands Beam.BeamLimitingDevices to its position populator.
        result.ApplyBeamLimitingDevices(beam_limiting_devices);

        var control_point_sequence = _object.GetSequence(TagType.ControlPointSequence);
        var control_points = new List<IControlPoint>();

        var control_point_populator = this.PopulatorFactory.CreateDicomControlPointPopulator(result, this.DataFactory, this.PopulatorFactory);

        foreach (var control_point in control_point_sequence) {
          var control_point_obj = control_point_populator.Process(control_point, null) as IControlPoint;

          if (control_point_obj != null) {
            control_points.Add(control_point_obj);
          }
        }
        result.ApplyControlPoints(control_points);

        result.BeamTechnique = this.GetBeamTechniqueType(result);

        if (result.CompletenessStateInterface != null) {
          result.CompletenessStateInterface.CompletenessState = CompletenessStateType.Complete;
        }

        return result;
      }
    }

    /// <summary>
    /// Matching is exact and case-sensitive: null gives Undefined and any other unlisted string
    /// gives Unknown. GetBeamTechniqueType treats only Undefined as unclassifiable.
    /// </summary>
    private static DicomBeamType String2DicomBeamTypeConverter(string _beam_type) {
      if (_beam_type == null) {
        return DicomBeamType.Undefined;
      }

      switch (_beam_type) {
        case "STATIC":
          return DicomBeamType.Static;

        case "DYNAMIC":
          return DicomBeamType.Dynamic;

        default:
          return DicomBeamType.Unknown;
      }
    }

    private static RadiationType String2RadiationTypeConverter(string _radiation_type) {
      if (_radiation_type == null) {
        return RadiationType.Undefined;
      }

      switch (_radiation_type) {
        case "PHOTON":
          return RadiationType.Photon;

        case "ELECTRON":
          return RadiationType.Electron;

        case "NEUTRON":
          return RadiationType.Neutron;

        case "PROTON":
          return RadiationType.Proton;

        default:
          return RadiationType.Unknown;
      }
    }

    /// <summary>
    /// Returns true when each device at the control point has a remembered position with the same
    /// number of leaf/jaw values, all exactly equal. Remembered devices that are absent from the
    /// point are not checked, so a point with no devices counts as unchanged. Null arguments count
    /// as changed.
    /// </summary>
    private bool SameLimitingDevice(IControlPoint _control_point, Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition> _positions_before) {
      if (_control_point == null || _positions_before == null) {
        return false;
      }

      IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition> control_point_limiting_devices = _control_point.BeamLimitingDevicePositions;

      foreach (var current_limiting_device in control_point_limiting_devices.Keys) {
        control_point_limiting_devices.TryGetValue(current_limiting_device, out IBeamLimitingDevicePosition current_limiting_device_position);

        // A device with no earlier position counts as a change.
        if (!_positions_before.TryGetValue(current_limiting_device, out IBeamLimitingDevicePosition prev_limiting_device_position)) {
          return false;
        }

        IReadOnlyList<double> prev_leaf_positions = prev_limiting_device_position.LeafJawPositions;
        IReadOnlyList<double> current_leaf_positions = current_limiting_device_position.LeafJawPositions;

        if (prev_leaf_positions.Count != current_leaf_positions.Count) {
          return false;
        }

        int index = 0;

        foreach (var leaf_position in prev_leaf_positions) {
          if (leaf_position != current_leaf_positions[index]) {
            return false;
          }
          index++;
        }
      }

      return true;
    }
  }
}
