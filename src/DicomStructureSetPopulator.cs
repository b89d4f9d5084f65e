/*
 * Fills an RT structure set from a DICOM object in two guarded phases. The first phase runs unless
 * the set's completeness state is already populated: it copies header tags, hands patient, series,
 * ROI observation and ROI creation to populators from the factory, attaches observations to ROIs
 * by ROI number, and gathers referenced series and contour images from nested sequences. The
 * second phase runs unless contours are already initialized: it fills each ROI's contours and
 * display color from the ROI contour sequence. ObjectMap hands out shared instances keyed by UID,
 * so repeated calls for the same UID reach the same structure set, series and image objects while
 * they stay alive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using BLCommon;

using DM;

namespace Pop
{
    /// <summary>
    /// Implements IStructureSetPopulator over DICOM input, creating child populators from
    /// PopulatorFactory on each call rather than holding them.
    /// </summary>
    public class DicomStructureSetPopulator : IStructureSetPopulator
    {
        public DicomStructureSetPopulator(IDataModel _data_model, IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
        {
            DataFactory = _data_factory;
            DataModel = _data_model;
            ObjectMap = _object_map;
            PopulatorFactory = _populator_factory;
        }

        public IDataFactory DataFactory { get; private set; }
        public IDataModel DataModel { get; private set; }
        public IObjectMap ObjectMap { get; private set; }
        /// <summary>
        /// Unlike the other dependencies this one has a public setter, so the factory can be
        /// swapped after construction and the next Process call uses the new one.
        /// </summary>
        public IDicomPopulatorFactory PopulatorFactory { get; set; }

        /// <summary>
        /// Returns null for any input that is not an IDicomObject, so callers can pass mixed
        /// objects and skip the non-DICOM ones.
        /// </summary>
        public object Process(IObject _object, object _object_to_populate)
        {
            var dicom_object = _object as IDicomObject;
            if (dicom_object == null) return null;
            return Process(dicom_object, _object_to_populate);
        }

        protected object Process(IDicomObject _dicom_object, object _object_to_populate)
        {
            var uid = _dicom_object.UID;

            var structure_set = _object_to_populate as IStructureSet;
            if (structure_set == null)
            {
                // With no target supplied, the set comes from ObjectMap under the STRUCT type and
                // this UID, so two calls with the same UID reach the same instance as long as the
                // map still holds it.
                structure_set = ObjectMap.GetStructuresetReference(uid, DataFactory);
            }

            // if this data is already completely populated, we don't need to go through all this
            if (structure_set.CompletenessStateInterface?.CompletenessState != CompletenessStateType.COMPLETESTATE_POPULATED)
            {
                // A structure set without a completeness interface keeps no state, so it is filled
                // on every call.
                structure_set.RegisterSourceNotification();

                structure_set.Modality = _dicom_object.Get<string>(TagType.Modality);
                structure_set.Name = _dicom_object.Get<string>(TagType.StructureSetName); // NOTE: This antiquated feature is no longer supported in DICOM, may end up with a new ID.
                structure_set.StructureSetDateTime = PopUsuals.DateTimeFromDicomObject(_dicom_object, TagType.StructureSetDate, TagType.StructureSetTime);
                structure_set.CreationDateTime = PopUsuals.DateTimeFromDicomObject(_dicom_object, TagType.InstanceCreationDate, TagType.InstanceCreationTime);
                structure_set.Description = _dicom_object.Get<string>(TagType.StructureSetDescription);

                // Populate the patient tag
                var populator = PopulatorFactory.CreateDicomPatientPopulator(DataModel, DataFactory);
                // The patient populator gets a null target, so it resolves or creates the patient
                // itself. The structure set then registers itself with that patient.
                structure_set.Patient = populator.Process(_dicom_object, null) as IPatient;
                structure_set.Patient.AddObject(structure_set);

                // Populate the series instance tag
                populator = PopulatorFactory.CreateDicomSeriesPopulator(DataModel, DataFactory, ObjectMap, PopulatorFactory);
                var series_uid = _dicom_object.Get<string>(TagType.SeriesInstanceUID);
                // A series is linked only when the object carries a SeriesInstanceUID and the
                // populator yields an ISeries. Otherwise Series keeps whatever value it had.
                if (series_uid != null)
                {
                    var series = populator?.Process(_dicom_object, null) as ISeries;
                    if (series != null)
                    {
                        structure_set.Series = series;

                        DataModel.AddSeries(structure_set.Series);

                        structure_set.Series.AddObject(structure_set);
                    }
                }

                // extract ROI observations
                var roiObservationList = new List<IROIObservation>();
                var roiObservationObjects = _dicom_object.GetSequence(TagType.RTROIObservationsSequence);

                // Iterate over ROI observations
                populator = PopulatorFactory.CreateDicomROIObservationPopulator(DataFactory);
                // Observations are collected first so that each ROI built below can pick out its
                // own observations from the full list.
                foreach (var roi_observation in roiObservationObjects)
                {
                    var new_roi_observation = populator?.Process(roi_observation, null) as IROIObservation;
                    if (new_roi_observation != null)
                    {
                        roiObservationList.Add(new_roi_observation);
                    }
                }

                // Get the Roi Sequence
                var roiList = _dicom_object.GetSequence(TagType.StructureSetROISequence);

                // Populate the ROI structure list
                var newRoiStructList = new Dictionary<int, IROI>();

                // iterate the roi items or structures...
                populator = PopulatorFactory.CreateDicomROIPopulator(DataFactory, ObjectMap);
                foreach (var roi in roiList)
                {
                    var new_roi = populator?.Process(roi, null) as IROI;
                    if (new_roi != null)
                    {
                        // The match is by number. An ROI numbered 3 receives every observation
                        // whose ReferencedROINumber is 3, or an empty array if there is none.
                        var matching_roi_observations = roiObservationList.Where(roi_observation => roi_observation.ReferencedROINumber == new_roi.Number);

                        new_roi.ApplyROIObservations(matching_roi_observations.ToArray());

                        // sanity
                        if (newRoiStructList.ContainsKey(new_roi.Number))
                        {
                            // A duplicate ROI number aborts before ApplyROIs and before the
                            // completeness state is set, so a later call starts the first phase
                            // again.
                            throw new Exception($"ROI Number {new_roi.Number} is duplicated.");
                        }
                        newRoiStructList.Add(new_roi.Number, new_roi);
                    }
                }

                // Add ROIs to StructureSet
                structure_set.ApplyROIs(newRoiStructList.Values.ToList());

                // The walk goes frame of reference, then study, then series, then contour image,
                // matching the nesting of the DICOM sequences.
                var refFoRList = _dicom_object.GetSequence(TagType.ReferencedFrameOfReferenceSequence);

                // Populate the referenced series list, assemble a alphabetical lookup in the mean time
                // to use when populating the contours on the structures
                var series_list = new List<ISeries>();
                var img_map_list = new List<Tuple<string, IImage>>();
                foreach (var referenced_frame_of_reference in refFoRList)
                {
                    var studyList = referenced_frame_of_reference.GetSequence(TagType.RTReferencedStudySequence);
                    foreach (var study in studyList)
                    {
                        var seriesList = study.GetSequence(TagType.RTReferencedSeriesSequence);
                        foreach (var refSeries in seriesList)
                        {
                            series_uid = refSeries.Get<string>(TagType.SeriesInstanceUID);
                            // Series lookup is keyed on the patient and UID pair, so it needs a
                            // patient. The same series UID under two patients yields two distinct
                            // series objects.
                            if (structure_set.Patient != null)
                            {
                                var series = ObjectMap.GetSeriesReference(structure_set.Patient, series_uid, DataFactory);
                                series_list.Add(series);
                                DataModel.AddSeries(series);
                            }

                            IImage img_reference = null;
                            var contour_image_sequence = refSeries.GetSequence(TagType.ContourImageSequence);
                            foreach (var contourImage in contour_image_sequence)
                            {
                                var instanceUID = contourImage.Get<string>(TagType.ReferencedSOPInstanceUID);
                                if (instanceUID != null)
                                {
                                    // Each image reference is keyed by its SOP instance UID. If an
                                    // image appears in several contour image items, it is added to
                                    // the list once per item.
                                    img_reference = ObjectMap.GetImageReference(instanceUID, DataFactory);
                                    img_map_list.Add(new Tuple<string, IImage>(instanceUID, img_reference));
                                }
                            }
                        }
                    }
                }

                // Have to add the Referenced Series & Images after looping over the ContourImageSequence.
                // Couldn't figure a way to get the source data in Dicom object directly. 
                // was getting 2008 HEADER, corrupt value for sequence item.
                structure_set.ApplyReferencedSeries(series_list);
                // Both lists are applied only after the whole walk finishes, so the structure set
                // receives them in one step.
                structure_set.ApplyReferencedContourImages(img_map_list);

                // Indicate this object is populated
                if (structure_set.CompletenessStateInterface != null)
                {
                    // Reached only after every earlier step succeeds. An exception anywhere above
                    // leaves the state unset, so the next call repopulates.
                    structure_set.CompletenessStateInterface.CompletenessState = CompletenessStateType.COMPLETESTATE_POPULATED;
                }
            }

            // If the contours have not been populated then seek to populate them
            if (!structure_set.ContoursInitialized)
            {
                // Iterate over the ROIContours storing them on the associated StructureSet ROI
                var populator = PopulatorFactory.CreateDicomContourPopulator(DataFactory);

                if (populator != null)
                {
                    // Indexing the set's current ROIs by number lets each ROI contour item find
                    // its ROI directly instead of scanning the list.
                    var roi_dictionary = new Dictionary<int, IROI>();
                    foreach (var roi in structure_set.ROIs)
                    {
                        roi_dictionary.Add(roi.Number, roi);
                    }

                    var roi_contour_sequence = _dicom_object.GetSequence(TagType.ROIContourSequence);
                    foreach (var roi_contour in roi_contour_sequence)
                    {
                        // ReferencedROINumber links this contour item to an entry of the
                        // StructureSetROISequence, whose ROIs were applied in the first phase.
                        int refROINumber = roi_contour.Get<int>(TagType.ReferencedROINumber);

                        Color? display_color = null;
                        if (roi_contour.Contains(TagType.ROIDisplayColor))
                        {
                            var color_values = roi_contour.Get<int[]>(TagType.ROIDisplayColor);
                            // ROIDisplayColor is an RGB triplet. For example, [255, 0, 0] gives
                            // opaque red, because the three-argument FromArgb sets alpha to 255.
                            display_color = Color.FromArgb(color_values[0], color_values[1], color_values[2]);
                        }

                        // Items without a ContourSequence are skipped entirely, so their ROI keeps
                        // its previous color and contours.
                        if (roi_contour.Contains(TagType.ContourSequence))
                        {
                            var contour_sequence = roi_contour.GetSequence(TagType.ContourSequence);
                            IList<IContour> contours = new List<IContour>();

                            foreach (var contourObj in contour_sequence)
                            {
                                var new_contour = populator.Process(contourObj, null) as IContour;
                                if (new_contour != null)
                                {
                                    contours.Add(new_contour);
                                }
                            }

                            // Contours whose referenced number matches no ROI in the set are built
                            // and then dropped.
                            if (roi_dictionary.TryGetValue(refROINumber, out var matching_roi))
                            {
                                matching_roi.DisplayColor = display_color;

                                matching_roi.ApplyContours(contours);

                                matching_roi.ContoursInitialized = true;
                            }
                        }
                    }

                    // Set only when a contour populator exists. If the factory returns null,
                    // contours stay uninitialized and are attempted again on the next call.
                    structure_set.ContoursInitialized = true;
                }
            }

            // The returned set may be the caller's own object or the one resolved through
            // ObjectMap.
            return structure_set;
        }
    }
}
