using System;
using System.Threading;

using Usuals;
using DM;
using BLCommon;

namespace Pop
{
    /// <summary>
    /// Caches shared data objects under a (key, ObjectType) pair, so the same key under different
    /// types gives distinct entries. Entries are held weakly, so an object stays cached only while
    /// something else still refers to it.
    /// </summary>
    public class ObjectMap : IObjectMap
    {
        public ObjectMap(IGeneratorID _generator_id)
        {
            // The key's first part is an object so composite keys such as (patient, uid) or (plan,
            // number) fit. Those rely on Tuple equality, which in turn relies on the equality of
            // its parts.
            mObjectMap = new WeakDictionary<Tuple<object, ObjectType>, object>();

            GeneratorID = _generator_id;
        }

        /// <summary>
        /// Takes the write lock because Cleanup changes the map and must not run alongside a read
        /// or an add.
        /// </summary>
        public void ReleaseEmptyReferences()
        {
            mObjectMapLock.EnterWriteLock();
            try
            {
                mObjectMap.Cleanup();
            }
            finally
            {
                mObjectMapLock.ExitWriteLock();
            }
        }

        public IImage GetImageReference(string _uid, IDataFactory _classFactory)
        {
            return GetObjectReference(_uid,
                            ObjectType.IMAGE,
                            _classFactory.CreateImage);
        }

        public IPlan GetPlanReference(string _uid, IDataFactory _classFactory)
        {
            return GetObjectReference(_uid,
                            ObjectType.PLAN,
                            _classFactory.CreatePlan);
        }

        public IStructureSet GetStructuresetReference(string _uid, IDataFactory _classFactory)
        {
            return GetObjectReference(_uid,
                            ObjectType.STRUCT,
                            _classFactory.CreateStructureSet);
        }

        public IDose GetDoseReference(string _uid, IDataFactory _classFactory)
        {
            return GetObjectReference(_uid,
                            ObjectType.DOSE,
                            _classFactory.CreateDose);
        }

        public ISeries GetSeriesReference(IPatient _patient, string _uid, IDataFactory _classFactory)
        {
            // Series are keyed by patient as well as UID, so the same series UID under two patient
            // objects gives two series objects.
            var pair = new Tuple<IPatient,string>(_patient, _uid);
            return GetObjectReference(pair,
                            ObjectType.SERIES,
                            _classFactory.CreateSeries);
        }

        public IFrameOfReference GetFORReference(string _uid, IDataFactory _classFactory)
        {
            return GetObjectReference(_uid,
                            ObjectType.FOR,
                            _classFactory.CreateFOR);
        }

        public IBeam GetBeamReference(IPlan _plan, int _beamNumber, IDataFactory _classFactory)
        {
            // Beam numbers are only unique within a plan, so the plan is part of the key.
            var pair = new Tuple<IPlan, int>(_plan, _beamNumber);

            return GetObjectReference(pair,
                            ObjectType.BEAM,
                            _classFactory.CreateBeam);
        }

        public IApplicationSetup GetApplicationSetupReference(IPlan _plan, int _application_setup_number, IDataFactory _classFactory)
        {
            var pair = new Tuple<IPlan, int>(_plan, _application_setup_number);
            return GetObjectReference(pair,
                            ObjectType.APPLICATION_SETUP,
                            _classFactory.CreateApplicationSetup);
        }

        public IRTImage GetRTImageReference(string _uid, IDataFactory _classFactory)
        {
            return GetObjectReference(_uid,
                            ObjectType.RTIMAGE,
                            _classFactory.CreateRTImage);
        }

        private delegate TResult CreateObjectFunction<out TResult>();

        internal delegate void ___Test_OptionalSleep();

        #region ___Test_Only

        internal IImage ___TestOnly_GetTestReference(
            string _uid, 
            IDataFactory _classFactory,
            ___Test_OptionalSleep _sleepfn)
        {
            return GetObjectReference(_uid,
                            ObjectType.IMAGE,
                            _classFactory.CreateImage, _sleepfn);
        }

        #endregion

        // The first time an object is encountered to be populated the object is null.  The
        // first Dicom object is used to create the object once, then the remaining
        // dicom objects will try to find that object already existing in the map.  This
        // avoids the need to write any special populator to handle creating the instance
        // of the object.
        private T GetObjectReference<T>(
            object _uid,
            ObjectType _type,
            CreateObjectFunction<T> _create_object) where T : class, IDataCommon
        {
            return GetObjectReference(
                _uid,
                _type,
                _create_object,
                (___Test_OptionalSleep)null);
        }

        /// <summary>
        /// Need to have the ability to introduce a delay in the thread where the Object Reference is created
        /// after getting a reference from the map, but before grabbing a lock on the map thus allowing
        /// some other process to get inside GetObjectReference and hopefully exercising the locking
        /// mechanism.
        /// </summary>
        private T GetObjectReference<T>(
            object _uid,
            ObjectType _type,
            CreateObjectFunction<T> _create_object, 
            ___Test_OptionalSleep _sleepfn) where T : class, IDataCommon
        {
            // Lookups normally take only the read lock, so concurrent callers that find an
            // existing object never block each other.
            var object_map_ref = GetDataReference(_uid, _type);

            if (_sleepfn != null)
            {
                _sleepfn();
            }

            T ret_val = null;

            if (object_map_ref != null)
            {
                ret_val = CastObjectToType<T>(object_map_ref);
            }
            else
            {
                // The lock policy allows recursion, so the read lock taken again inside
                // GetDataReference is allowed while this write lock is held.
                mObjectMapLock.EnterWriteLock();
                try
                {
                    // Try again inside the write lock because it is possible that between coming out of the read lock
                    // and entering the write lock, another thread has grabbed the lock and added an instance of this
                    // type(_create_object)
                    object_map_ref = GetDataReference(_uid, _type);
                    // Only the thread that still finds no entry under the write lock creates the
                    // object. Each key therefore gets exactly one instance, even when several
                    // threads miss on the first lookup.
                    if (object_map_ref == null)
                    {
                        // The INT should already be set on the Object coming out with items sourced from a C++ factory.
                        // In the case where we don't need to create an object we don't need a DB object id.
                        // In the case where the object was created in a managed factory, we need to set an object ID.
                        ret_val = _create_object();
                        // A factory may return null; then nothing is cached and the caller gets
                        // null, and the next call tries to create the object again.
                        if (ret_val != null)
                        {
                            // With no generator, ObjectID is set to null.
                            ret_val.ObjectID = GeneratorID?.Generate();
                        }

                        if (ret_val != null)
                        {
                            // With a null key, AddDataReference stores nothing and returns null.
                            // SetKey then gets null, and later calls create a new object each
                            // time.
                            var key = AddDataReference(_uid, _type, ret_val);
                            if (ret_val != null)
                            {
                                ret_val.SetKey(key);
                            }
                        }
                    }
                }
                finally
                {
                    mObjectMapLock.ExitWriteLock();
                }
                // Set only when another thread added the object between the two lookups; in that
                // case its instance is returned instead of a new one.
                if (object_map_ref != null)
                {
                    ret_val = CastObjectToType<T>(object_map_ref);
                }
            }

            return ret_val;
        }

        private T CastObjectToType<T>(object _object) where T : class, IDataCommon
        {
            // Uses a soft cast, so an entry of an unexpected type comes back as null rather than
            // throwing.
            return _object as T;
        }

        private object GetDataReference(object _uid, ObjectType _type)
        {
            object ref_object = null;
            mObjectMapLock.EnterReadLock();
            try
            {
                mObjectMap.TryGetValue(new Tuple<object, ObjectType>(_uid, _type), out ref_object);
                return ref_object;
            }
            finally
            {
                mObjectMapLock.ExitReadLock();
            }
        }

        private object AddDataReference(object _uid, ObjectType _type, object _ref_object)
        {
            if (_uid != null)
            {
                var key = new Tuple<object, ObjectType>(_uid, _type);
                // Add runs only under the write lock taken in GetObjectReference, which is the
                // only caller.
                mObjectMap.Add(key, _ref_object);
                return key;
            }
            return null;
        }

        private IGeneratorID GeneratorID { get; set; }

        // Key    = int ID of object
        // Object = object to query 
        // Weak referenced objects. These objects expire and are removed as soon as the garbage collector collects them.
        // Next time the dictionary is accessed the entry is recreated.
        private WeakDictionary<Tuple<object, ObjectType>, object> mObjectMap;
        /// <summary>
        /// Recursion support is needed because GetObjectReference calls GetDataReference, which
        /// takes the read lock, while already holding the write lock.
        /// </summary>
        private ReaderWriterLockSlim mObjectMapLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    }
}
