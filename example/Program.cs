/*
 * Loads one DICOM folder into a model, passing the in-memory database to the loader. It then
 * builds a second model from that database and prints both models the same way. The second load
 * gets a new model and a new ObjectMap, so the database and the informations object are the only
 * inputs the two loads share. Contours are not part of either printout. They are loaded afterwards
 * for each structure set of the folder model, through the same loader and object map the folder
 * load used. The program returns 1 on a wrong argument count and 0 once every step has run.
 */
using System;
using System.Linq;
using System.Threading;
using BLCommon;
using DM;
using Pop;

namespace Example
{
    /// <summary>
    /// Loads a folder of DICOM files, rebuilds the same objects from the database's records, then
    /// loads the contours of each structure set.
    /// </summary>
    class Program
    {
        static int Main(string[] _args)
        {
            // Exactly one argument, the folder, is accepted; no argument or extra ones print the
            // usage line to standard error and end with exit code 1.
            if (_args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <folder>");
                return 1;
            }

            var database = new InMemoryDatabase();
            var object_map = new ObjectMap(database);
            var informations = new LoadingInformations();
            // Subscribed before any load so that warnings raised while loading are printed; the
            // same informations object is handed to both loaders.
            informations.WarningAdded += (sender, warning) => Console.WriteLine($"warning: {warning.Value}");
            var loader = new Loader();
            var model = new DataModel();
            // Must run before the database load below, because that load rebuilds its model from
            // this same database instance.
            loader.LoadDICOMFromFolder(new FolderFiles(_args[0]), model, null, object_map, CancellationToken.None,
                database, database, new FilePathCollector(null), informations, 10);
            Console.WriteLine("== Loaded from the folder");
            Print(model);

            var database_model = new DataModel();
            // A fresh model and a fresh ObjectMap, so nothing built by the folder load is reused;
            // only the database links the two models.
            new DataBaseLoader(database_model, null, new ObjectMap(null), database, CancellationToken.None, informations).Load();
            Console.WriteLine("== Rebuilt from the database");
            Print(database_model);

            Console.WriteLine("== Contours");
            foreach (var structure_set in model.StructureSets)
            {
                // Contours are loaded per structure set only here, after both printouts, so Print
                // never shows contour counts; the folder load's object map is passed again.
                loader.LoadAdditionalData(structure_set, model, null, object_map, CancellationToken.None);
                foreach (var roi in structure_set.ROIs)
                    Console.WriteLine($"ROI {roi.Number} {roi.Name}: {roi.Contours.Count} contours, colour {roi.DisplayColor}");
            }
            return 0;
        }

        /// <summary>
        /// Prints each collection of a model in a fixed order; a missing approval module or plan
        /// prints as empty text through ?. inside the interpolation.
        /// </summary>
        static void Print(IDataModel _model)
        {
            foreach (var patient in _model.Patients)
                Console.WriteLine($"Patient {patient.ID} {patient.Name}, born {patient.BirthDateTime}");
            foreach (var series in _model.Series)
                Console.WriteLine($"Series {series.Name} {series.Modality} '{series.Description}', {series.Objects.Count} objects");
            foreach (var image in _model.Images)
                Console.WriteLine($"Image {image.Modality} {image.Colums}x{image.Rows} at {image.Position}");
            foreach (var plan in _model.Plans)
            {
                Console.WriteLine($"Plan '{plan.Name}' {plan.PlanType} {plan.ExternalSubtype}, approval {plan.ApprovalModule?.ApprovalStatus}, structure set {plan.StructureSetUID}");
                // Beams are read by index from 0 to NumberOfBeams-1 through GetBeam, since the
                // plan exposes no beam list.
                for (int i = 0; i < plan.NumberOfBeams; i++)
                {
                    var beam = plan.GetBeam(i);
                    Console.WriteLine($"  Beam {beam.BeamNumber} '{beam.BeamName}' {beam.BeamTechnique}, {beam.ControlPoints.Count} control points");
                }
                foreach (var setup in plan.ApplicationSetups)
                    Console.WriteLine($"  Application setup {setup.ApplicationSetupNumber} '{setup.ApplicationSetupName}' {setup.ApplicationSetupType}");
            }
            foreach (var structure_set in _model.StructureSets)
            {
                Console.WriteLine($"Structure set '{structure_set.Name}', {structure_set.ReferencedContourImages.Count} referenced images");
                foreach (var roi in structure_set.ROIs)
                    Console.WriteLine($"  ROI {roi.Number} {roi.Name}: {string.Join(", ", roi.ROIObservations.Select(o => o.RTROIInterpretedType))}");
            }
            // Each list is flattened with string.Join, so an empty list prints nothing after its
            // label.
            foreach (var dose in _model.Doses)
                Console.WriteLine($"Dose {dose.DoseSummationType} {dose.Units}, offsets {string.Join(" ", dose.GridFrameOffsetVector)}, plans {string.Join(" ", dose.ReferencedPlanUIDs)}, beams {string.Join(" ", dose.BeamNumbers)}");
            foreach (var rt_image in _model.RTImages)
                Console.WriteLine($"RT image '{rt_image.RTImageLabel}', plan '{rt_image.Plan?.Name}', beam {rt_image.BeamNumber}");
        }
    }
}
