/*
 * Each test reads one object kind back from a load of the sample folder. The kinds are patient,
 * series, frame of reference and image geometry; plan, beams, control points and collimators;
 * structure set ROIs and references; dose scaling and links; and the RT image. The tests compare
 * the values stored in the sample files and the object links that the load draws, such as a dose
 * attached to its plan and beam. The links are checked with Assert.Same, so objects must be
 * shared, not just equal.
 */
using System;
using System.IO;
using System.Linq;
using DM;
using MathNet.Spatial.Euclidean;
using Xunit;

namespace Pop.Tests
{
    /// <summary>
    /// One folder load of data/sample, read back object kind by object kind.
    /// </summary>
    public class FolderLoadTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so this initializer loads the folder
        /// again for every test method.
        /// </summary>
        private readonly DataModel mModel = TestData.LoadFolder(TestData.Sample);

        [Fact]
        public void ImagesGivePatientSeriesFrameAndGeometry()
        {
            var patient = Assert.Single(mModel.Patients);
            Assert.Equal("PAT001", patient.ID);
            Assert.Equal("Test^Patient", patient.Name);
            Assert.Equal(new DateTime(1970, 1, 1, 12, 0, 0), patient.BirthDateTime);

            // The localizer is left out.
            Assert.Equal(2, mModel.Images.Count);
            // The predicate picks the CT series out of the model's series, which may include
            // others.
            var series = Assert.Single(mModel.Series, s => s.Modality == "CT");
            Assert.Equal("CT head", series.Description);
            Assert.Equal(2, series.SeriesNumber);
            Assert.Equal(new DateTime(2024, 1, 2, 10, 15, 0), series.SeriesDateTime);
            var image = mModel.Images.Single(i => i.Position.Z == -50);
            Assert.Same(patient, image.Patient);
            Assert.Same(series, image.Series);
            Assert.Contains(image, series.Objects);
            Assert.Contains(image, patient.Objects);
            // Both slices must share one frame of reference object, not only equal UIDs.
            Assert.Same(mModel.Images[0].FOR, mModel.Images[1].FOR);
            Assert.Equal(TestData.Root + "1.2", image.FOR.FrameOfReferenceUID);
            Assert.Equal(new Point3D(-10, -20, -50), image.Position);
            Assert.Equal(UnitVector3D.XAxis, image.OrientationRow);
            Assert.Equal(UnitVector3D.YAxis, image.OrientationColumn);
            Assert.Equal((2, 2), (image.Rows, image.Colums));
            // Row and column spacing differ (0.5 against 0.75), so a swap of the two would fail
            // here.
            Assert.Equal((0.5, 0.75), (image.PixelSpacingRow, image.PixelSpacingColumn));
            Assert.Equal((-50, 3), (image.SliceLocation, image.SliceThickness));
        }

        [Fact]
        public void PlanGivesBeamsSetupsApprovalAndStructureSet()
        {
            var plan = Assert.Single(mModel.Plans);
            Assert.Equal(("Plan one", "Plan1", "CURATIVE"), (plan.Name, plan.Label, plan.PlanIntent));
            Assert.Equal(PlanType.External, plan.PlanType);
            Assert.Equal(ExternalSubtype.Photon, plan.ExternalSubtype);
            Assert.Equal(ApprovalStatus.Approved, plan.ApprovalModule.ApprovalStatus);
            Assert.Equal("Doe^John", plan.ApprovalModule.ReviewerName);
            Assert.Equal(new DateTime(2024, 1, 4, 8, 0, 0), plan.ApprovalModule.ReviewDateTime);
            Assert.Equal(TestData.Root + "3.5", plan.StructureSetUID);
            Assert.Same(Assert.Single(mModel.StructureSets), plan.StructureSet);
            string root = new FolderFiles(TestData.Sample).RootDirectory;
            // GetSourceObjects maps the full path of a loaded file back to the objects built from
            // it.
            Assert.Same(plan, Assert.Single(mModel.GetSourceObjects(Path.Combine(root, "plan.dcm"))));
            var source = Assert.Single(plan.DataSourceInfoInterface.Sources);
            Assert.Equal(("file stream", root, "plan.dcm"), (source.SourceType, source.RootSource, source.RelativeSource));
            var setup = Assert.Single(plan.ApplicationSetups);
            Assert.Equal((1, "Setup1", "FLETCHER"), (setup.ApplicationSetupNumber, setup.ApplicationSetupName, setup.ApplicationSetupType));

            Assert.Equal(2, plan.NumberOfBeams);
            // The test expects beam number 1 at GetBeam(0), so the argument is a position in the
            // plan, not a beam number.
            var fixed_beam = plan.GetBeam(0);
            Assert.Equal((1, "Static", DicomBeamType.Static, RadiationType.Photon),
                (fixed_beam.BeamNumber, fixed_beam.BeamName, fixed_beam.BeamType, fixed_beam.RadiationType));
            Assert.Equal(BeamTechniqueType.Static, fixed_beam.BeamTechnique);
            Assert.Equal(3, fixed_beam.BeamLimitingDevices.Count);
            var mlc = fixed_beam.BeamLimitingDevices[RTBeamLimitingDeviceType.MultiLeafCollimatorX];
            Assert.Equal(2, mlc.NumberOfLeafJawPairs);
            // Two leaf pairs need three boundaries, one more than the pair count.
            Assert.Equal(new[] { -10.0, 0, 10 }, mlc.LeafPositionBoundaries);
            Assert.Equal(2, fixed_beam.ControlPoints.Count);
            var first = fixed_beam.ControlPoints[0];
            Assert.Equal((0, 0.0, GantryRotationDirection.None), (first.CumulativeMetersetWeight, first.GantryAngle, first.ControlPointGantryRotationDirection));
            // Two leaf pairs give four leaf positions, while the asymmetric jaw below has two.
            Assert.Equal(new[] { -5.0, -5, 5, 5 }, first.BeamLimitingDevicePositions[RTBeamLimitingDeviceType.MultiLeafCollimatorX].LeafJawPositions);
            Assert.Equal(new[] { -50.0, 50 }, first.BeamLimitingDevicePositions[RTBeamLimitingDeviceType.AsymX].LeafJawPositions);
            // The test expects no gantry angle for the second control point; the first point's 0
            // is not carried forward.
            Assert.Null(fixed_beam.ControlPoints[1].GantryAngle);

            var arc = plan.GetBeam(1);
            // The arc beam must come out as a dynamic technique with gantry movement, unlike the
            // static first beam.
            Assert.Equal(BeamTechniqueType.DynamicWithGantryMovementWithinMU, arc.BeamTechnique);
            Assert.Equal(GantryRotationDirection.Clockwise, arc.ControlPoints[0].ControlPointGantryRotationDirection);
            Assert.Equal(3, arc.ControlPoints.Count);
        }

        [Fact]
        public void StructureSetGivesROIsObservationsAndReferencesWithoutContours()
        {
            var structure_set = Assert.Single(mModel.StructureSets);
            Assert.Equal(("Struct one", "Test structures"), (structure_set.Name, structure_set.Description));
            Assert.Same(mModel.Patients.Single(), structure_set.Patient);
            Assert.Equal(new[] { "Body", "PTV" }, structure_set.ROIs.OrderBy(r => r.Number).Select(r => r.Name));
            var body = structure_set.ROIs.Single(r => r.Number == 1);
            var observation = Assert.Single(body.ROIObservations);
            Assert.Equal(("EXTERNAL", "body"), (observation.RTROIInterpretedType, observation.ROIObservationLabel));
            Assert.Same(mModel.Images[0].FOR, body.ReferencedFrameOfReference);

            Assert.Same(mModel.Images[0].Series, Assert.Single(structure_set.ReferencedSeries));
            // Each reference pairs a referenced image UID (Item1) with an image object (Item2),
            // and the next line requires every such object to be one of the loaded images.
            Assert.Equal(new[] { TestData.Root + "3.1", TestData.Root + "3.2" }, structure_set.ReferencedContourImages.Select(r => r.Item1));
            Assert.All(structure_set.ReferencedContourImages, reference => Assert.Contains(reference.Item2, mModel.Images));

            // A folder load leaves contours unloaded; LoaderTests fills them later through
            // LoadAdditionalData.
            Assert.False(structure_set.ContoursInitialized);
            Assert.All(structure_set.ROIs, roi => Assert.Empty(roi.Contours));
        }

        [Fact]
        public void DoseGivesUnitsScalingOffsetsPlanAndBeam()
        {
            var dose = Assert.Single(mModel.Doses);
            var plan = mModel.Plans.Single();
            Assert.Equal((DoseUnits.Gy, 0.001, SummationType.Beam), (dose.Units, dose.DoseGridScaling, dose.DoseSummationType));
            Assert.Equal(new[] { 0.0, 3, 6 }, dose.GridFrameOffsetVector);
            Assert.Same(plan, Assert.Single(dose.Plans));
            Assert.Equal(TestData.Root + "3.4", Assert.Single(dose.ReferencedPlanUIDs));
            Assert.Contains(dose, plan.Doses);
            // Fraction group 1 and beam number 2 tie the dose to GetBeam(1), the second position,
            // so the first beam must get no dose.
            Assert.Equal((1, 2), (dose.FractionGroupNumber, Assert.Single(dose.BeamNumbers)));
            Assert.Contains(dose, plan.GetBeam(1).Doses);
            Assert.Empty(plan.GetBeam(0).Doses);
        }

        [Fact]
        public void RTImageGivesPlanAndBeam()
        {
            var rt_image = Assert.Single(mModel.RTImages);
            var plan = mModel.Plans.Single();
            Assert.Equal(("Portal1", "PORTAL", 1), (rt_image.RTImageLabel, rt_image.RTImageType, rt_image.BeamNumber));
            Assert.Same(plan, rt_image.Plan);
            Assert.Contains(rt_image, plan.RTImages);
            Assert.Contains(rt_image, plan.GetBeam(0).RTImages);
            // Three distinct values make any mix-up of the isocenter axes fail.
            Assert.Equal((1.5, 2.5, 3.5), (rt_image.IsocenterPositionX, rt_image.IsocenterPositionY, rt_image.IsocenterPositionZ));
        }
    }
}
