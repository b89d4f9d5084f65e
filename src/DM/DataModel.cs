/*
 * Collects the patients, series, images, plans, structure sets, doses and RT images that loaders
 * add, each kind in its own list, plus a map from a source string to the objects read from it.
 * Patients are looked up by ID and name under a lock on their list. Every other Add goes through
 * DataCommon.AddOnce, and a source's list is found or created under a lock on the map and then
 * filled outside it. Readers get each list through DataCommon.ReadOnly, and LoadingStart and
 * LoadingFinish only raise their events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DM
{
    /// <summary>
    /// Holds what the loaders read. Populators add to it from several threads at once, and the same
    /// object may be added by several files, so each Add keeps one entry an object.
    /// </summary>
    public class DataModel : IDataModel
    {
        private List<IPatient> mPatients = new List<IPatient>();
        private List<ISeries> mSeries = new List<ISeries>();
        private List<IImage> mImages = new List<IImage>();
        private List<IPlan> mPlans = new List<IPlan>();
        private List<IStructureSet> mStructureSets = new List<IStructureSet>();
        private List<IDose> mDoses = new List<IDose>();
        private List<IRTImage> mRTImages = new List<IRTImage>();
        /// <summary>
        /// Keyed by the source string as given, with the default ordinal and case-sensitive
        /// comparer, so two spellings of one source make two entries.
        /// </summary>
        private Dictionary<string, List<IDataCommon>> mSourceObjects = new Dictionary<string, List<IDataCommon>>();

        public event EventHandler LoadingStarted;
        public event EventHandler LoadingFinished;

        public IReadOnlyList<IPatient> Patients => DataCommon.ReadOnly(mPatients);
        public IReadOnlyList<ISeries> Series => DataCommon.ReadOnly(mSeries);
        public IReadOnlyList<IImage> Images => DataCommon.ReadOnly(mImages);
        public IReadOnlyList<IPlan> Plans => DataCommon.ReadOnly(mPlans);
        public IReadOnlyList<IStructureSet> StructureSets => DataCommon.ReadOnly(mStructureSets);
        public IReadOnlyList<IDose> Doses => DataCommon.ReadOnly(mDoses);
        public IReadOnlyList<IRTImage> RTImages => DataCommon.ReadOnly(mRTImages);

        public void LoadingStart()
        {
            // Handlers run synchronously on the calling thread; with no subscriber nothing
            // happens.
            LoadingStarted?.Invoke(this, EventArgs.Empty);
        }

        public void LoadingFinish()
        {
            LoadingFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Finds the patient with this ID and name, or adds a new one.
        /// </summary>
        public IPatient GetOrCreatePatient(string _id, string _name, out bool _created)
        {
            lock (mPatients)
            {
                // A patient matches only when both ID and name are equal by ordinal ==, so the
                // same ID with another name creates a second patient.
                IPatient patient = mPatients.FirstOrDefault(p => p.ID == _id && p.Name == _name);
                // True only for the call that added the patient, so a caller can tell a new
                // patient from one found.
                _created = patient == null;
                if (_created)
                {
                    patient = new Patient(_id, _name);
                    mPatients.Add(patient);
                }
                return patient;
            }
        }

        public void AddSeries(ISeries _series) => DataCommon.AddOnce(mSeries, _series);
        public void AddImage(IImage _image) => DataCommon.AddOnce(mImages, _image);
        public void AddPlan(IPlan _plan) => DataCommon.AddOnce(mPlans, _plan);
        public void AddStructureSet(IStructureSet _structure_set) => DataCommon.AddOnce(mStructureSets, _structure_set);
        public void AddDose(IDose _dose) => DataCommon.AddOnce(mDoses, _dose);
        public void AddRTImage(IRTImage _rt_image) => DataCommon.AddOnce(mRTImages, _rt_image);

        public void AddSourceObject(string _source, IDataCommon _object)
        {
            List<IDataCommon> objects;
            // The lock covers only finding or creating the list; without it, two threads with a
            // new source could both try to add it, and Dictionary.Add would throw on the second.
            lock (mSourceObjects)
            {
                if (!mSourceObjects.TryGetValue(_source, out objects))
                {
                    objects = new List<IDataCommon>();
                    mSourceObjects.Add(_source, objects);
                }
            }
            DataCommon.AddOnce(objects, _object);
        }

        public IReadOnlyList<IDataCommon> GetSourceObjects(string _source)
        {
            List<IDataCommon> objects;
            lock (mSourceObjects)
            {
                if (!mSourceObjects.TryGetValue(_source, out objects))
                    return new IDataCommon[0];
            }
            return DataCommon.ReadOnly(objects);
        }
    }
}
