/*
 * Stands for one patient, fixed by ID and name at construction. AddObject passes each object
 * through DataCommon.AddOnce, and Objects hands the list out through DataCommon.ReadOnly.
 */
using System;
using System.Collections.Generic;

namespace DM
{
    public class Patient : IPatient
    {
        private List<IDataCommon> mObjects = new List<IDataCommon>();

        public Patient(string _id, string _name)
        {
            ID = _id;
            Name = _name;
        }

        public string ID { get; }
        public string Name { get; }
        public DateTime? BirthDateTime { get; set; }
        public IReadOnlyList<IDataCommon> Objects => DataCommon.ReadOnly(mObjects);

        public void AddObject(IDataCommon _object)
        {
            DataCommon.AddOnce(mObjects, _object);
        }
    }
}
