/*
 * Builds or refreshes the model series for a DICOM dataset. It needs a series instance UID and a
 * patient obtained through the patient populator. It then takes the series for that patient and
 * UID from ObjectMap and overwrites its name, modality, description, number, frame of reference
 * and date. The series is marked FULL only when the dataset has a SOP class UID.
 */
using System;
using DM;

namespace Pop
{
    class DicomSeriesPopulator : IPopulator
    {
        public DicomSeriesPopulator(DM.IDataModel _data_model, DM.IDataFactory _data_factory, IObjectMap _object_map, IDicomPopulatorFactory _populator_factory)
        {
            DataFactory = _data_factory;
            DataModel = _data_model;
            ObjectMap = _object_map;
            PopulatorFactory = _populator_factory;
        }
        public DM.IDataFactory DataFactory { get; private set; }
        public DM.IDataModel DataModel { get; private set; }
        public IObjectMap ObjectMap { get; private set; }
        private IDicomPopulatorFactory PopulatorFactory { get; set; }
        public object Process(IObject _object, object _object_to_populate)
        {
            var dicom_object = _object as IDicomObject;
            if (dicom_object == null)
            {
                return null;
            }
            return Process(dicom_object);
        }
        private object Process(IDicomObject _dicom_object)
        {
            // Read first because only datasets with a SOP Class UID may mark the series FULL at
            // the end.
            bool valid_object = _dicom_object.Contains(TagType.SOPClassUID);
            string uid = _dicom_object.Get<string>(TagType.SeriesInstanceUID, 0);
            // Without a series UID there is nothing to key the series on, so null is returned.
            if(uid == null)
            {
                return null;
            }
            DM.IPatient patient = null;
            // A patient is looked up only when a patient name or ID tag exists. If neither tag
            // exists, or the patient populator returns no IPatient, the method returns null and no
            // series is made.
            if(_dicom_object.Contains(TagType.PatientName) || _dicom_object.Contains(TagType.PatientID))
            {
                patient = PopulatorFactory.CreateDicomPatientPopulator(DataModel, DataFactory).Process(_dicom_object, null) as DM.IPatient;
            }
            if(patient == null)
            {
                return null;
            }
            // ObjectMap keys the series by patient and series UID, so datasets of one series reuse
            // the same object, and the fields below are overwritten on each call.
            DM.ISeries ret_value = this.ObjectMap.GetSeriesReference(patient, uid, DataFactory);
            // The series UID doubles as its display name.
            ret_value.Name = uid;
            ret_value.Modality = _dicom_object.Get<string>(TagType.Modality, 0);
            ret_value.Description = _dicom_object.Get<string>(TagType.SeriesDescription, 0);
            ret_value.Patient = patient;
            if(_dicom_object.Contains(TagType.SeriesNumber))
            {
                ret_value.SeriesNumber = _dicom_object.Get<int>(TagType.SeriesNumber, 0);
            }
            // The frame of reference is set only when present; otherwise any earlier value stays.
            if (_dicom_object.Contains(TagType.FrameOfReferenceUID))
            {
                string frame_of_reference_uid = _dicom_object.Get<string>(TagType.FrameOfReferenceUID, 0);
                DM.IFrameOfReference lFor = this.ObjectMap.GetFORReference(frame_of_reference_uid, DataFactory);
                lFor.FrameOfReferenceUID = frame_of_reference_uid;
                ret_value.FOR = lFor;
            }
            ret_value.SeriesDateTime = PopUsuals.DateTimeFromDicomObject(_dicom_object, TagType.SeriesDate, TagType.SeriesTime);
            // Without a SOP Class UID the series is still returned, but its completeness state is
            // left as it was.
            if (ret_value.CompletenessStateInterface != null && valid_object)
            {
                if (ret_value.CompletenessStateInterface.CompletenessState != DM.CompletenessStateType.FULL)
                {
                    ret_value.CompletenessStateInterface.CompletenessState = DM.CompletenessStateType.FULL;
                }
            }
            return ret_value;
        }
    }
}
