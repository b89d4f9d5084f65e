/*
 * Holds one series' values and the objects loaders attach to it. As Patient does with its own
 * list, AddObject goes through the inherited AddOnce and Objects through ReadOnly.
 */
using System;
using System.Collections.Generic;

namespace DM
{
    public class Series : DataCommon, ISeries
    {
        private List<IDataCommon> mObjects = new List<IDataCommon>();

        public string Name { get; set; }
        public string Modality { get; set; }
        public string Description { get; set; }
        public int? SeriesNumber { get; set; }
        public DateTime? SeriesDateTime { get; set; }
        public IPatient Patient { get; set; }
        public IFrameOfReference FOR { get; set; }
        public IReadOnlyList<IDataCommon> Objects => ReadOnly(mObjects);

        public void AddObject(IDataCommon _object)
        {
            AddOnce(mObjects, _object);
        }
    }
}
