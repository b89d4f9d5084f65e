/*
 * Covers the Loader entry points beyond a plain folder load. One test loads a chosen list of
 * files, and another fills in contours and colours after a folder load. Two tests populate objects
 * that give less than usual: a structure set with no completeness state, and an image whose
 * factory gives no series populator. The last tests count progress, honour a token that is already
 * cancelled, and turn populator errors into import warnings for each error source.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using BLCommon;
using DM;
using Xunit;

namespace Pop.Tests
{
    public class LoaderTests
    {
        [Fact]
        public void IndividualFilesLoadOnlyThoseAndAnEmptyListLeavesTheModel()
        {
            var database = new InMemoryDatabase();
            var model = new DataModel();
            var loader = new Loader();
            loader.LoadDICOMFromIndividualFiles(new[] { new FilePath(TestData.Sample, "ct1.dcm"), new FilePath(TestData.Sample, "rtimage.dcm") },
                model, null, new ObjectMap(database), CancellationToken.None, database, database);
            Assert.Equal(-50, Assert.Single(model.Images).Position.Z);
            Assert.Equal(1, Assert.Single(model.RTImages).BeamNumber);
            // dose.dcm is not in the list, so no dose may appear even though the folder holds one.
            Assert.Empty(model.Doses);

            var untouched = new DataModel();
            int events = 0;
            untouched.LoadingStarted += (sender, args) => events++;
            untouched.LoadingFinished += (sender, args) => events++;
            // An empty file list must leave the model alone entirely, down to its LoadingStarted
            // and LoadingFinished events.
            loader.LoadDICOMFromIndividualFiles(new FilePath[0], untouched, null, new ObjectMap(database), CancellationToken.None, database, database);
            Assert.Equal(0, events);
            Assert.Empty(untouched.Patients);
        }

        [Fact]
        public void AdditionalDataLoadsContoursAndColours()
        {
            var model = TestData.LoadFolder(TestData.Sample);
            var structure_set = model.StructureSets.Single();
            new Loader().LoadAdditionalData(structure_set, model, null, new ObjectMap(null), CancellationToken.None);

            // The structure set starts with contours unloaded after the folder load, so these
            // flags show that this call loaded them.
            Assert.True(structure_set.ContoursInitialized);
            var body = structure_set.ROIs.Single(r => r.Number == 1);
            Assert.True(body.ContoursInitialized);
            Assert.Equal(Color.FromArgb(255, 0, 0), body.DisplayColor);
            Assert.Equal(2, body.Contours.Count);
            var contour = body.Contours[0];
            Assert.Equal(ContourGeometricType.ClosedPlanar, contour.GeometricType);
            Assert.Equal(4, contour.Points.Count);
            Assert.Equal(3, contour.PlanePoints.Count);
            // Every point of the first Body contour lies on Z -50, the plane of the first CT
            // slice.
            Assert.All(contour.Points, point => Assert.Equal(-50, point.Z));
            var ptv = structure_set.ROIs.Single(r => r.Number == 2);
            Assert.Equal(Color.FromArgb(0, 255, 0), ptv.DisplayColor);
            Assert.Single(ptv.Contours);
        }

        [Fact]
        public void AStructureSetWithoutCompletenessStateIsFilled()
        {
            var structure_set = new StructureSetWithoutState();
            // The same populator that runs during a folder load must still fill the name and the
            // ROIs when the completeness state is null.
            var dicom_object = new FODicomObjectFactory(false).CreateObject(new FileList(new[] { "struct.dcm" }, TestData.Sample).DataSources().Single());
            new DicomPopulatorFactory().CreateDicomStructureSetPopulator(new DataModel(), new DataFactory(), new ObjectMap(null), new DicomPopulatorFactory())
                .Process(dicom_object, structure_set);
            Assert.Equal("Struct one", structure_set.Name);
            Assert.Equal(2, structure_set.ROIs.Count);
        }

        [Fact]
        public void AnImageIsFilledWhenTheFactoryGivesNoSeriesPopulator()
        {
            var dicom_object = new FODicomObjectFactory(false).CreateObject(new FileList(new[] { "ct1.dcm" }, TestData.Sample).DataSources().Single());
            var image = (IImage)new DicomImagePopulator(new DataModel(), new DataFactory(), new ObjectMap(null), new DicomExtendedPopulatorFactory())
                .Process(dicom_object, null);
            // DicomExtendedPopulatorFactory is expected to give no series populator here, so the
            // image gets no series, yet it must still be marked FULL.
            Assert.Null(image.Series);
            Assert.Equal(CompletenessStateType.FULL, image.CompletenessStateInterface.CompletenessState);
        }

        [Fact]
        public void ProgressCountsEveryFileAndACancelledLoadReadsNone()
        {
            var action = new CountingAction();
            TestData.LoadFolder(TestData.Sample, _action: action);
            // The maximum and the step count must both equal the eight files of the sample folder,
            // one step per file.
            Assert.Equal((8, 8), (action.Maximum, action.Steps));

            var cancelled = new CancellationTokenSource();
            // The token is cancelled before the load starts, so no file may be read and no patient
            // created.
            cancelled.Cancel();
            var model = TestData.LoadFolder(TestData.Sample, _token: cancelled.Token);
            Assert.Empty(model.Patients);
        }

        [Fact]
        public void FolderLoadErrorsBecomeImportWarnings()
        {
            var informations = new LoadingInformations();
            var warnings = new List<ErorrWarning>();
            informations.WarningAdded += (sender, args) => warnings.Add(args.Value);
            // Two ROIs with one number make the structure set populator throw.
            TestData.LoadFolder(System.IO.Path.Combine(TestData.Sample, "..", "bad"), _informations: informations);
            // The populator's exception must become exactly one UnknownError warning, not a failed
            // load.
            Assert.Equal(new[] { ErorrWarning.UnknownError }, warnings);
        }

        [Theory]
        [InlineData(PopulatorError.NoIdentification, ErrorSource.Database, ErorrWarning.NoIdentification)]
        [InlineData(PopulatorError.NoIdentification, ErrorSource.Import, ErorrWarning.UnknownError)]
        [InlineData(PopulatorError.BadFileFormat, ErrorSource.Database, ErorrWarning.BadDatabaseFormat)]
        [InlineData(PopulatorError.BadFileFormat, ErrorSource.Import, ErorrWarning.BadFileFormat)]
        [InlineData(PopulatorError.UnknownDICOM, ErrorSource.Import, ErorrWarning.UnknowDICOM)]
        [InlineData(PopulatorError.NoDatabase, ErrorSource.Database, ErorrWarning.UnknownError)]
        [InlineData(PopulatorError.no_error, ErrorSource.Database, null)]
        [InlineData(PopulatorError.None, ErrorSource.Import, null)]
        public void PopulatorErrorsMapToWarningsPerSource(PopulatorError _error, ErrorSource _source, ErorrWarning? _expected)
        {
            var informations = new LoadingInformations();
            var warnings = new List<ErorrWarning>();
            informations.WarningAdded += (sender, args) => warnings.Add(args.Value);
            informations.ProcessError(_error, _source);
            // A value that is not a PopulatorError must add nothing, so the expected list holds at
            // most the one warning from the line above.
            informations.ProcessError("not a populator error", _source);
            Assert.Equal(_expected == null ? new ErorrWarning[0] : new[] { _expected.Value }, warnings);
        }

        /// <summary>
        /// A structure set that keeps no completeness state, as the interface allows.
        /// </summary>
        private class StructureSetWithoutState : StructureSet, IDataCommon
        {
            /// <summary>
            /// This explicit implementation hides any state the base class keeps, so callers that
            /// go through IDataCommon get null.
            /// </summary>
            ICompletenessState IDataCommon.CompletenessStateInterface => null;
        }

        private class CountingAction : IAction
        {
            private int mMaximum;
            private int mSteps;
            public int Maximum => mMaximum;
            public int Steps => mSteps;
            /// <summary>
            /// Interlocked keeps both counts right if the loader reports progress from several
            /// threads at once.
            /// </summary>
            public void IncreaseMaxBy(int _count) => Interlocked.Add(ref mMaximum, _count);
            public void Step() => Interlocked.Increment(ref mSteps);
        }
    }
}
