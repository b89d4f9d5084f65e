/*
 * Tests for the loading rules: how beams and plans are classified, what dose objects look like
 * after a folder load, what converters return for null and unknown text, whether XML‑recorded tags
 * read back intact, and the shape of generated UIDs. The classification tests build beams, control
 * points and plans in memory through the private helpers at the end of the class, each from a new
 * DataFactory. The dose test and the brachy part of the plan test load the Extra folder through
 * TestData.LoadFolder, so their expectations depend on the files in that folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLCommon;
using DM;
using Xunit;

namespace Pop.Tests
{
    /// <summary>
    /// The rules the loading jobs rest on, related cases grouped.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Prefix that every generated UID is expected to start with; the tests append the
        /// component they expect for each case, such as "4." for a generated plan, "5." for IMAGE,
        /// "999." for BEAM and "998." for UNINITIALIZED.
        /// </summary>
        private const string mGeneratedRoot = "1.3.6.1.4.1.20468.3.3.999.";

        /// <summary>
        /// Each Cp call gives cumulative meterset weight, gantry angle and leaf opening, so the
        /// cases differ only in which of those change from one control point to the next.
        /// </summary>
        [Fact]
        public void BeamTechniqueFollowsGantryAndLeafMotion()
        {
            // The populator gets null for all four dependencies; these checks depend on
            // GetBeamTechniqueType needing only the beam passed in.
            var populator = new DicomBeamPopulator(null, null, null, null);
            Assert.Equal(BeamTechniqueType.Unknown, populator.GetBeamTechniqueType(null));
            // A beam of Undefined type with no control points is expected to give Unknown, just as
            // a null beam does.
            Assert.Equal(BeamTechniqueType.Unknown, populator.GetBeamTechniqueType(Beam(DicomBeamType.Undefined)));
            // With a single control point nothing can move, so a Static beam is expected to be
            // Static.
            Assert.Equal(BeamTechniqueType.Static, populator.GetBeamTechniqueType(Beam(DicomBeamType.Static, Cp(0, 0, 1))));
            // Two points, nothing moves but the meterset.
            Assert.Equal(BeamTechniqueType.Static, populator.GetBeamTechniqueType(
                Beam(DicomBeamType.Static, Cp(0, 0, 1), Cp(1, 0, 1))));
            // Two points, the gantry turns while the beam is on.
            Assert.Equal(BeamTechniqueType.VMATConstantDoseRate, populator.GetBeamTechniqueType(
                Beam(DicomBeamType.Dynamic, Cp(0, 0, 1, GantryRotationDirection.Clockwise), Cp(1, 90, 1))));
            // Leaves move while the beam is on, the gantry stays.
            Assert.Equal(BeamTechniqueType.IMS, populator.GetBeamTechniqueType(
                Beam(DicomBeamType.Dynamic, Cp(0, 0, 1), Cp(0.5, 0, 2), Cp(1, 0, 3))));
            // Leaves move while the beam is on, the gantry only between segments.
            Assert.Equal(BeamTechniqueType.DynamicWithGantryMovementWithinMU, populator.GetBeamTechniqueType(
                Beam(DicomBeamType.Dynamic, Cp(0, 0, 1, GantryRotationDirection.Clockwise), Cp(0.5, 0, 2), Cp(0.5, 90, 2), Cp(1, 90, 3))));
        }

        [Fact]
        public void PlanTypeAndExternalSubtypeFollowBrachyTypeAndRadiation()
        {
            var populator = new DicomPlanPopulator(null, null, null, null);
            // A null plan gives null_type, which is a different result from the Undefined given
            // for plans whose fields disagree.
            Assert.Equal(PlanType.null_type, populator.GetPlanType(null));
            // Expected results: a brachy type with beams present gives Undefined, Unspecified
            // without beams also gives Undefined, and a set brachy type (here Unknown) without
            // beams gives Brachy.
            Assert.Equal(PlanType.Undefined, populator.GetPlanType(Plan(BrachyTreatmentType.HighDoseBrachy, true)));
            Assert.Equal(PlanType.Undefined, populator.GetPlanType(Plan(BrachyTreatmentType.Unspecified, false)));
            Assert.Equal(PlanType.Brachy, populator.GetPlanType(Plan(BrachyTreatmentType.Unknown, false)));

            // This plan keeps the factory's default PlanType because the radiation helper is what
            // sets External, and its subtype is expected to be null_type.
            Assert.Equal(ExternalSubtype.null_type, populator.GetPlanExternalSubtype(Plan(BrachyTreatmentType.Unspecified, true)));
            // Expected subtypes: all electron gives Electron, photon mixed with electron gives
            // PhotonElectron, and any other mix or a plan with no beams gives Undefined.
            Assert.Equal(ExternalSubtype.Electron, populator.GetPlanExternalSubtype(Plan(RadiationType.Electron, RadiationType.Electron)));
            Assert.Equal(ExternalSubtype.PhotonElectron, populator.GetPlanExternalSubtype(Plan(RadiationType.Photon, RadiationType.Electron)));
            Assert.Equal(ExternalSubtype.Undefined, populator.GetPlanExternalSubtype(Plan(RadiationType.Photon, RadiationType.Proton)));
            Assert.Equal(ExternalSubtype.Undefined, populator.GetPlanExternalSubtype(Plan(RadiationType.Ion, RadiationType.null_type)));
            Assert.Equal(ExternalSubtype.Undefined, populator.GetPlanExternalSubtype(Plan()));

            // Single throws unless exactly one plan in the folder carries this name.
            var brachy = TestData.LoadFolder(TestData.Extra).Plans.Single(p => p.Name == "Brachy plan");
            Assert.Equal((PlanType.Brachy, ExternalSubtype.null_type), (brachy.PlanType, brachy.ExternalSubtype));
            Assert.Equal(BrachyTreatmentType.HighDoseBrachy, brachy.BrachyTreatmentType);
            // The brachy plan is expected to have two application setups.
            Assert.Equal(2, brachy.ApplicationSetups.Count);
        }

        [Fact]
        public void DoseOffsetsSummationsAndUnitsFollowTheFile()
        {
            var model = TestData.LoadFolder(TestData.Extra);
            // Each Single here requires exactly one dose of that summation type in the Extra
            // folder.
            var relative = model.Doses.Single(d => d.DoseSummationType == SummationType.Plan);
            // This dose is expected to keep offsets 0, 2 and 4, with relative units and no grid
            // scaling.
            Assert.Equal(new[] { 0.0, 2, 4 }, relative.GridFrameOffsetVector);
            Assert.Equal(DoseUnits.Relative, relative.Units);
            Assert.Null(relative.DoseGridScaling);
            Assert.Equal(TestData.Root + "3.4", Assert.Single(relative.ReferencedPlanUIDs));

            // Offsets neither from the first plane nor from 0 give none.
            var multi = model.Doses.Single(d => d.DoseSummationType == SummationType.MultiPlan);
            Assert.Empty(multi.GridFrameOffsetVector);
            Assert.Equal(DoseUnits.Unknown, multi.Units);
            // The multi‑plan dose is linked both ways: it lists two plans from the model, and each
            // of those plans lists the dose.
            Assert.Equal(2, multi.Plans.Count);
            Assert.All(multi.Plans, plan => Assert.Contains(plan, model.Plans));
            Assert.Equal(2, multi.Plans.Count(plan => plan.Doses.Contains(multi)));

            // A dose of unknown summation with no plan gets a plan under a new UID.
            var unknown = model.Doses.Single(d => d.DoseSummationType == SummationType.Unknown);
            // A dose with no referenced plan receives exactly one generated plan UID, under the
            // generated prefix.
            Assert.StartsWith(mGeneratedRoot + "4.", Assert.Single(unknown.ReferencedPlanUIDs));
            // The plan created for that UID has no name, holds the dose, and is the same instance
            // that GetPlan returns.
            Assert.Same(unknown.GetPlan(), model.Plans.Single(p => p.Doses.Contains(unknown) && p.Name == null));
            // The generated plan is attached to the model's single patient.
            Assert.Same(model.Patients.Single(), unknown.GetPlan().Patient);
        }

        [Fact]
        public void ConvertersGiveTheirNullAndUnknownValues()
        {
            Assert.Equal(RTBeamLimitingDeviceType.Undefined, DicomBeamLimitingDevicePopulator.BeamLimitingDeviceTypeConverter(null));
            // Lowercase "mlcx" is expected to give Other, not MultiLeafCollimatorX, so only the
            // exact uppercase text maps to a specific device type.
            Assert.Equal(RTBeamLimitingDeviceType.Other, DicomBeamLimitingDevicePopulator.BeamLimitingDeviceTypeConverter("mlcx"));
            Assert.Equal(RTBeamLimitingDeviceType.MultiLeafCollimatorY, DicomBeamLimitingDevicePopulator.BeamLimitingDeviceTypeConverter("MLCY"));
            // Null approval text gives Invalid, and lowercase "approved" gives Unknown.
            Assert.Equal(ApprovalStatus.Invalid, DicomApprovalModulePopulator.String2DicomApprovalStatusConverter(null));
            Assert.Equal(ApprovalStatus.Unknown, DicomApprovalModulePopulator.String2DicomApprovalStatusConverter("approved"));
            var plan_populator = new DicomPlanPopulator(null, null, null, null);
            Assert.Equal(BrachyTreatmentType.Unspecified, plan_populator.String2BrachyTreatmentType(null));
            // The trailing space means "HDR " is expected to give Unknown, so the input is not
            // trimmed.
            Assert.Equal(BrachyTreatmentType.Unknown, plan_populator.String2BrachyTreatmentType("HDR "));
            var contour_populator = new DicomContourPopulator(null);
            Assert.Equal(ContourGeometricType.Undefined, contour_populator.ContourGeometricType(null));
            // Null gives Undefined, and "CLOSED" is expected to give Unspecified.
            Assert.Equal(ContourGeometricType.Unspecified, contour_populator.ContourGeometricType("CLOSED"));
            // A list of four values is expected to give an empty result rather than a partial set
            // of points.
            Assert.Empty(contour_populator.ParseToPoints(new double[] { 1, 2, 3, 4 }));
        }

        [Fact]
        public void RecordedTagsReadBackThroughXml()
        {
            var recorder = new DicomTagToXmlRecorder();
            recorder.RecordElement(TagType.SOPInstanceUID, "1.2.3", 0);
            // Modality is recorded twice, and the object read back is expected to be of type DOSE,
            // so the second value must not replace the first.
            recorder.RecordElement(TagType.Modality, "RTDOSE", 0);
            recorder.RecordElement(TagType.Modality, "CT", 0);
            // Only index 1 is recorded; reading index 0 back is expected to give 0.
            recorder.RecordElement(TagType.GridFrameOffsetVector, 2.5, 1);
            recorder.RecordElement(TagType.NumberOfFrames, 3, 0);
            // The control character is expected to be dropped on read‑back, giving "ab".
            recorder.RecordElement(TagType.DoseComment, "a\u0001b", null);
            recorder.RecordElement(TagType.InstanceCreationDate, new DateTime(2024, 1, 3, 9, 30, 0), 0);
            recorder.RecordElement(TagType.FrameIncrementPointer, TagType.GridFrameOffsetVector, 0);
            // Two separate calls for the same sequence tag are expected to produce two items, read
            // back below in recording order.
            recorder.GetSequenceTagRecorder(TagType.ReferencedRTPlanSequence).RecordElement(TagType.ReferencedSOPInstanceUID, "1.2.4", 0);
            recorder.GetSequenceTagRecorder(TagType.ReferencedRTPlanSequence).RecordElement(TagType.ReferencedSOPInstanceUID, "1.2.5", 0);

            // The recorded XML goes into the row's Data, and the row ID 7 becomes the object's
            // ObjectID.
            var row = new DbObject { ID = 7, Data = recorder.GetRecordString() };
            row.Files.Add(new DbFile { Folder = new DbFolder { Path = "/root" }, Path = "a.dcm", Size = 1, DateTime = DateTime.UnixEpoch });
            // The row is turned into a data source, and Single requires exactly one source from
            // one row.
            var dicom_object = (IDicomObject)new XmlDicomObjectFactory().CreateObject(new DataBaseSourceList(new[] { row }).DataSources().Single());

            Assert.Equal(("1.2.3", 7L, ObjectType.DOSE), (dicom_object.UID, dicom_object.ObjectID.Value, dicom_object.Type));
            Assert.Equal(2.5, dicom_object.Get<double>(TagType.GridFrameOffsetVector, 1));
            Assert.Equal(0, dicom_object.Get<double>(TagType.GridFrameOffsetVector, 0));
            Assert.Equal(3, dicom_object.Get<int>(TagType.NumberOfFrames, 0));
            Assert.Equal("ab", dicom_object.Get<string>(TagType.DoseComment, "none"));
            // A tag that was never recorded returns the default passed in.
            Assert.Equal("none", dicom_object.Get<string>(TagType.DoseType, "none"));
            Assert.Equal(new DateTime(2024, 1, 3, 9, 30, 0), dicom_object.Get<DateTime>(TagType.InstanceCreationDate));
            Assert.Equal(TagType.GridFrameOffsetVector, dicom_object.Get<TagType>(TagType.FrameIncrementPointer));
            Assert.True(dicom_object.Contains(TagType.ReferencedRTPlanSequence));
            Assert.Equal(new[] { "1.2.4", "1.2.5" },
                dicom_object.GetSequence(TagType.ReferencedRTPlanSequence).Select(item => item.Get<string>(TagType.ReferencedSOPInstanceUID)));
            // This is expected to return false even though the sequence holds two items.
            Assert.False(dicom_object.GetDicomReferencedSOP_UID(TagType.ReferencedRTPlanSequence, out _, out _));
            // A sequence that was never recorded reads as empty, not null.
            Assert.Empty(dicom_object.GetSequence(TagType.BeamSequence));

            // With a recorder attached, values of other types are still returned.
            var recorded = (IDicomObject)new FODicomObjectFactory(true).CreateObject(new FileList(new[] { "struct.dcm" }, TestData.Sample).DataSources().Single());
            Assert.Equal(new[] { 255, 0, 0 }, recorded.GetSequence(TagType.ROIContourSequence)[0].Get<int[]>(TagType.ROIDisplayColor));

            // A record without files still gives a source.
            var without_file = new DataBaseSourceList(new[] { new DbObject { ID = 8, Data = row.Data } }).DataSources().Single();
            Assert.Equal("1.2.3", ((IDicomObject)new XmlDicomObjectFactory().CreateObject(without_file)).UID);
        }

        [Fact]
        public void GeneratedUIDsAreNewAndNameTheirType()
        {
            var tools = new DicomPopulatorTools();
            string first = tools.GenerateUID(ObjectType.IMAGE);
            Assert.StartsWith(mGeneratedRoot + "5.", first);
            // Two calls for the same type must give different UIDs.
            Assert.NotEqual(first, tools.GenerateUID(ObjectType.IMAGE));
            Assert.StartsWith(mGeneratedRoot + "999.", tools.GenerateUID(ObjectType.BEAM));
            Assert.StartsWith(mGeneratedRoot + "998.", tools.GenerateUID(ObjectType.UNINITIALIZED));
            // The result must stay within the DICOM 64‑character UID limit and contain only digit
            // groups separated by dots.
            Assert.True(first.Length <= 64);
            Assert.Matches(@"^[0-9]+(\.[0-9]+)*$", first);
        }

        private static IBeam Beam(DicomBeamType _type, params IControlPoint[] _control_points)
        {
            // The beam type is set before control points are applied; an empty params array gives
            // a beam with none.
            var beam = new DataFactory().CreateBeam();
            beam.BeamType = _type;
            beam.ApplyControlPoints(_control_points);
            return beam;
        }

        /// <summary>
        /// A control point whose MLC leaves stand at the given position.
        /// </summary>
        private static IControlPoint Cp(double _weight, double _gantry, double _leaves, GantryRotationDirection _direction = GantryRotationDirection.None)
        {
            // One MLCX device position is added per control point, so a beam's leaf motion comes
            // only from the _leaves values.
            var control_point = new DataFactory().CreateControlPoint();
            control_point.CumulativeMetersetWeight = _weight;
            control_point.GantryAngle = _gantry;
            // Defaults to None; the moving cases set Clockwise on the first point only.
            control_point.ControlPointGantryRotationDirection = _direction;
            var position = new DataFactory().CreateBeamLimitingDevicePosition();
            position.Type = RTBeamLimitingDeviceType.MultiLeafCollimatorX;
            // The leaves open symmetrically, so for example Cp(0.5, 0, 2) stores -2 and 2;
            // changing _leaves between points is the leaf motion the technique checks read.
            position.SetLeafJawPositions(new[] { -_leaves, _leaves });
            control_point.AddBeamLimitingDevicePosition(position);
            return control_point;
        }

        /// <summary>
        /// PlanType is left at the factory default here.
        /// </summary>
        private static IPlan Plan(BrachyTreatmentType _brachy, bool _has_beams)
        {
            var plan = new DataFactory().CreatePlan();
            plan.BrachyTreatmentType = _brachy;
            plan.HasBeams = _has_beams;
            return plan;
        }

        private static IPlan Plan(params RadiationType[] _radiations)
        {
            // Starts from an Unspecified brachy type with HasBeams true, so Plan() with no
            // arguments gives an External plan that claims beams but holds none.
            var plan = Plan(BrachyTreatmentType.Unspecified, true);
            plan.PlanType = PlanType.External;
            // Adds one beam per radiation type, in the order given; a null_type entry still adds a
            // beam.
            plan.ApplyBeams(_radiations.Select(radiation =>
            {
                var beam = new DataFactory().CreateBeam();
                beam.RadiationType = radiation;
                return beam;
            }).ToList());
            return plan;
        }
    }
}
