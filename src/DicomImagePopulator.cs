/*
 * Turns one DICOM image dataset into a model image. Process casts the input to IDicomObject and
 * drops localizer images. It then fetches or reuses the image for the SOP instance UID from
 * ObjectMap and fills size, modality, timestamps, geometry and spacing. Patient and series come
 * from populators that PopulatorFactory builds on the same dataset, and frames of reference come
 * from ObjectMap, so objects with matching UIDs are shared across calls. The image is linked into
 * its patient and series, the series is added to DataModel, and the image is marked FULL so later
 * calls leave it alone.
 */
using System;
using DM;
using MathNet.Spatial.Euclidean;
using System.Collections.ObjectModel;

namespace Pop
{
    public class DicomImagePopulator : IImagePopulator
    {
        /// <summary>
        /// Image types that are skipped, checked against the third value of ImageType only:
        /// "ORIGINAL\PRIMARY\LOCALIZER" yields null, while the same word in another position still
        /// passes.
        /// </summary>
        private Collection<string> NotProcessedTypes { get; } = new Collection<string>() { "LOCALIZER" };
        public DicomImagePopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
        {
            DataFactory = _data_factory;
            DataModel = _data_model;
            ObjectMap = _object_map;
            PopulatorFactory = _populator_factory;
        }
        public DM.IDataFactory DataFactory { get; private set; }
        public DM.IDataModel DataModel { get; private set; }
        public IObjectMap ObjectMap { get; private set; }
        public IDicomPopulatorFactory PopulatorFactory { get; set; }
        /// <summary>
        /// Entry point: anything other than an IDicomObject returns null without touching the
        /// model.
        /// </summary>
        public object Process(IObject _object, object _object_to_populate)
        {
            var dicom_object = _object as IDicomObject;
            if (dicom_object == null)
            {
                return null;
            }
            return Process(dicom_object, _object_to_populate);
        }
        /// <summary>
        /// Fills an image in place. A passed IImage is reused; otherwise ObjectMap supplies the
        /// image for the SOP instance UID, so repeated datasets with the same UID share one object.
        /// Returns null only for skipped image types.
        /// </summary>
        private object Process(IDicomObject _object, object _object_to_populate)
        {
            // Ignore unprocessed types
            if (_object.Contains(TagType.ImageType))
            {
                // Be careful always filter non null or empty strings !!!
                string image_type = _object.Get<string>(TagType.ImageType, 2,string.Empty);
                if (NotProcessedTypes.Contains(image_type))
                {
                    return null;
                }
            }
            string uid = _object.UID;
            DM.IImage ret_value = _object_to_populate as DM.IImage;
            if(ret_value == null)
            {
                ret_value = ObjectMap.GetImageReference(uid, DataFactory);
            }
            // Check to not overwrite
            if (ret_value?.CompletenessStateInterface?.CompletenessState == DM.CompletenessStateType.FULL)
            {
                return ret_value;
            }
            ret_value.RegisterSourceNotification();
            // Columns and rows read index 0; through FODicomObject an absent or unreadable tag
            // comes back as 0 rather than throwing.
            ret_value.Colums = _object.Get<int>(TagType.Columns, 0);
            ret_value.Rows = _object.Get<int>(TagType.Rows, 0);
            ret_value.FOR = null;
            ret_value.Modality = _object.Get<string>(TagType.Modality, 0);
            ret_value.CreationDateTime = PopUsuals.DateTimeFromDicomObject(_object, TagType.InstanceCreationDate, TagType.InstanceCreationTime); 
            // The next lines call AddObject on the result, so this relies on the patient populator
            // returning an IPatient for the dataset.
            IPopulator populator = PopulatorFactory.CreateDicomPatientPopulator(DataModel, DataFactory);
            ret_value.Patient = populator.Process(_object, null) as DM.IPatient;
            ret_value.Patient.AddObject(ret_value);
            // ImagePositionPatient holds three values, x, y and z, each read by its index.
            double position_x = _object.Get<double>(TagType.ImagePositionPatient, 0);
            double position_y = _object.Get<double>(TagType.ImagePositionPatient, 1);
            double position_z = _object.Get<double>(TagType.ImagePositionPatient, 2);
            ret_value.Position = new Point3D(position_x, position_y, position_z);
            // ImageOrientationPatient holds six values: indices 0-2 give the row direction and 3-5
            // the column direction. Each triplet is set only when its length is above zero,
            // because UnitVector3D.Create normalises and a zero vector has no direction. When a
            // triplet is skipped, the image keeps its previous orientation.
            if(_object.Contains(TagType.ImageOrientationPatient))
            {
                double x = _object.Get<double>(TagType.ImageOrientationPatient, 0);
                double y = _object.Get<double>(TagType.ImageOrientationPatient, 1);
                double z = _object.Get<double>(TagType.ImageOrientationPatient, 2);
                var vec = new Vector3D(x, y, z);
                if (vec.Length > 0)
                {
                    ret_value.OrientationRow = UnitVector3D.Create(x, y, z);
                }
                double x_col = _object.Get<double>(TagType.ImageOrientationPatient, 3);
                double y_col = _object.Get<double>(TagType.ImageOrientationPatient, 4);
                double z_col = _object.Get<double>(TagType.ImageOrientationPatient, 5);
                vec = new Vector3D(x_col, y_col, z_col);
                if (vec.Length > 0)
                {
                    ret_value.OrientationColumn = UnitVector3D.Create(x_col, y_col, z_col);
                }
            }
            // PixelSpacing index 0 goes to the row spacing and index 1 to the column spacing.
            ret_value.PixelSpacingRow = _object.Get<double>(TagType.PixelSpacing, 0);
            ret_value.PixelSpacingColumn = _object.Get<double>(TagType.PixelSpacing, 1);
            // Slice location and thickness are optional; when absent, the image keeps whatever it
            // held before.
            if(_object.Contains(TagType.SliceLocation))
            {
                ret_value.SliceLocation = _object.Get<double>(TagType.SliceLocation, 0);
            }
            if (_object.Contains(TagType.SliceThickness))
            {
                ret_value.SliceThickness = _object.Get<double>(TagType.SliceThickness, 0);
            }
            // The frame of reference comes from ObjectMap by UID, so images and series with the
            // same UID share one object.
            string frame_reference_id = _object.Get<string>(TagType.FrameOfReferenceUID, 0);
            DM.IFrameOfReference lFor = this.ObjectMap.GetFORReference(frame_reference_id, DataFactory);
            lFor.FrameOfReferenceUID = frame_reference_id;
            ret_value.FOR = lFor;
            // The series populator reads the same dataset. It returns null when there is no series
            // UID or no patient, and the image is then left without a series.
            string series_uid = _object.Get<string>(TagType.SeriesInstanceUID, 0);
            if (series_uid != null)
            {
                IPopulator series_populator = PopulatorFactory.CreateDicomSeriesPopulator(DataModel, DataFactory, ObjectMap, PopulatorFactory);
                var series = series_populator?.Process(_object, null) as DM.ISeries;
                if (series != null)
                {
                    ret_value.Series = series;
                    DataModel.AddSeries(ret_value.Series);
                    ret_value.Series.AddObject(ret_value);
                }
            }
            // Marking the image FULL makes a later call with the same UID return at the
            // completeness check instead of rewriting it.
            if (ret_value.CompletenessStateInterface != null)
            {
                ret_value.CompletenessStateInterface.CompletenessState = DM.CompletenessStateType.FULL;
            }
            return ret_value;
        }
    }
}
