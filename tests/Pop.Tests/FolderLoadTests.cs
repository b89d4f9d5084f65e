using System.Linq;
using DM;
using Xunit;

namespace Pop.Tests
{
    public class FolderLoadTests
    {
        [Fact]
        public void FolderLoadGivesPatientImageAndPlan()
        {
            var model = TestData.LoadFolder(TestData.Sample);

            var patient = Assert.Single(model.Patients);
            Assert.Equal("PAT001", patient.ID);
            Assert.Equal("Test^Patient", patient.Name);
            var image = model.Images.First();
            Assert.Equal("CT", image.Modality);
            Assert.Same(patient, image.Patient);
            var plan = Assert.Single(model.Plans);
            Assert.Equal("Plan one", plan.Name);
            Assert.Equal(2, plan.NumberOfBeams);
        }
    }
}
