/*
 * Loads a temp copy of the sample folder into an in-memory database twice, then rebuilds models
 * from the stored rows alone. The first load must record a row for every file and an object row
 * for every DICOM object. The second load must read only the file added between the two loads.
 * DataBaseLoader then rebuilds the whole model, with its links between plan, structure set, dose
 * and RT image, and also loads a chosen subset by object ID.
 */
using System.IO;
using System.Linq;
using System.Threading;
using BLCommon;
using DM;
using Xunit;

namespace Pop.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void FolderLoadsRecordFilesAndDataBaseLoaderRebuildsTheObjects()
        {
            string folder = TestData.CopyToTemp(TestData.Sample, "ct1.dcm", "plan.dcm", "struct.dcm", "dose.dcm", "rtimage.dcm", "notes.txt");
            var database = new InMemoryDatabase();
            var first = TestData.LoadFolder(folder, database);
            string root = new FolderFiles(folder).RootDirectory;
            // Six file rows but five object rows: notes.txt is recorded as a file and yields no
            // object.
            Assert.Equal(6, database.GetFiles(root).Count());
            Assert.Equal(5, database.GetObjectCount());
            var plan_row = Assert.Single(database.GetObjectsByModality("RTPLAN", null));
            Assert.Equal(first.Plans.Single().ObjectID, plan_row.ID);
            Assert.Contains("Plan one", plan_row.Data);

            // Unchanged files, the text file among them, are skipped; the new one is loaded.
            File.Copy(Path.Combine(TestData.Sample, "ct2.dcm"), Path.Combine(folder, "ct2.dcm"));
            var second = TestData.LoadFolder(folder, database);
            // The model returned by the second load holds only what that load read, which is the
            // one new slice, at Z -47.
            Assert.Equal(-47, Assert.Single(second.Images).Position.Z);
            Assert.Empty(second.Plans);
            Assert.Empty(second.Doses);
            // The added file brings one more file row and one more object row, with no duplicates
            // of the earlier ones.
            Assert.Equal(7, database.GetFiles(root).Count());
            Assert.Equal(6, database.GetObjectCount());

            var rebuilt = new DataModel();
            // The object map gets no database, so the rebuilt objects can only come from the rows
            // that DataBaseLoader reads.
            var loader = new DataBaseLoader(rebuilt, null, new ObjectMap(null), database, CancellationToken.None, new LoadingInformations());
            bool finished = false;
            loader.LoadingFinished += (sender, args) => finished = true;
            loader.Load();
            // The flag is checked right after Load returns, so the event must have been raised
            // before Load returned.
            Assert.True(finished);
            Assert.Equal(2, rebuilt.Images.Count);
            var plan = Assert.Single(rebuilt.Plans);
            Assert.Equal(plan_row.ID, plan.ObjectID);
            Assert.Equal(("Plan one", PlanType.External, 2), (plan.Name, plan.PlanType, plan.NumberOfBeams));
            Assert.Equal(BeamTechniqueType.DynamicWithGantryMovementWithinMU, plan.GetBeam(1).BeamTechnique);
            Assert.Same(plan.StructureSet, Assert.Single(rebuilt.StructureSets));
            Assert.Equal(2, plan.StructureSet.ROIs.Count);
            var dose = Assert.Single(rebuilt.Doses);
            Assert.Equal(new[] { 0.0, 3, 6 }, dose.GridFrameOffsetVector);
            Assert.Contains(dose, plan.GetBeam(1).Doses);
            Assert.Same(plan, Assert.Single(rebuilt.RTImages).Plan);
            var source = Assert.Single(dose.DataSourceInfoInterface.Sources);
            // A rebuilt object records an "xml stream" source instead of the "file stream" of a
            // folder load, but it keeps the original root and the relative file name.
            Assert.Equal(("xml stream", root, "dose.dcm"), (source.SourceType, source.RootSource, source.RelativeSource));

            var some = new DataModel();
            new DataBaseLoader(some, null, new ObjectMap(null), database, CancellationToken.None, new LoadingInformations())
                .Load(new[] { plan_row.ID });
            Assert.Equal("Plan one", Assert.Single(some.Plans).Name);
            Assert.Empty(some.Images);
        }
    }
}
