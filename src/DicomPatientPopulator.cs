/*
 * Resolves the patient that a DICOM object belongs to. The patient name and ID come from the first
 * value of their tags, and the data model returns an existing patient or creates one. Only a newly
 * created patient gets its birth date and time. Non-DICOM input gives null, and ObjectMap is
 * always null.
 */
using System;
using DM;

namespace Pop
{
  internal class DicomPatientPopulator : IPopulator
  {
    public DicomPatientPopulator(IDataModel _data_model, IDataFactory _data_factory)
    {
      DataFactory = _data_factory;
      DataModel = _data_model;
    }

    public IDataFactory DataFactory
    {
      get;
      private set;
    }

    public IDataModel DataModel
    {
      get;
      private set;
    }

    public IObjectMap ObjectMap
    {
      get { return null; }
    }

    public object Process(IObject _object, object _object_to_populate)
    {
      IDicomObject dicom_object = _object as IDicomObject;
      if (dicom_object == null)
        return null;

      return Process(dicom_object);
    }

    private object Process(IDicomObject _dicom_object)
    {
      string patient_name = _dicom_object.Get<string>(TagType.PatientName, 0);
      string patient_id = _dicom_object.Get<string>(TagType.PatientID, 0);
      bool patient_new = false;
      IPatient patient = DataModel.GetOrCreatePatient(patient_id, patient_name, out patient_new);
      // An existing patient keeps its birth date, so a later file cannot change it.
      if (patient_new)
      {
        patient.BirthDateTime = PopUsuals.DateTimeFromDicomObject(_dicom_object, TagType.PatientBirthDate, TagType.PatientBirthTime);
      }

      return patient;
    }
  }
}
