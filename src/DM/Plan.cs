/*
 * Holds the values read for one plan and the objects tied to it. Beams and application setups are
 * each replaced as a whole by their Apply method, which copies the sequence into a new list. Doses
 * and RT images instead grow one at a time through AddDose and AddRTImage, which go through
 * AddOnce. HasBeams is set separately and is not derived from the beam list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DM
{
    public class Plan : DataCommon, IPlan
    {
        private List<IBeam> mBeams = new List<IBeam>();
        private List<IApplicationSetup> mApplicationSetups = new List<IApplicationSetup>();
        private List<IDose> mDoses = new List<IDose>();
        private List<IRTImage> mRTImages = new List<IRTImage>();

        public string Modality { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string PlanIntent { get; set; }
        public BrachyTreatmentType BrachyTreatmentType { get; set; }
        public PlanType PlanType { get; set; }
        public ExternalSubtype ExternalSubtype { get; set; }
        public IPatient Patient { get; set; }
        public ISeries Series { get; set; }
        public IFrameOfReference FOR { get; set; }
        public bool HasBeams { get; set; }
        /// <summary>
        /// Counts the list last given to ApplyBeams, and is zero before any call.
        /// </summary>
        public int NumberOfBeams => mBeams.Count;
        public IReadOnlyList<IApplicationSetup> ApplicationSetups => ReadOnly(mApplicationSetups);
        public IStructureSet StructureSet { get; set; }
        public string StructureSetUID { get; set; }
        public IApprovalModule ApprovalModule { get; set; }
        public DateTime? PlanDateTime { get; set; }
        public DateTime? CreationDateTime { get; set; }
        public IReadOnlyList<IDose> Doses => ReadOnly(mDoses);
        public IReadOnlyList<IRTImage> RTImages => ReadOnly(mRTImages);

        public IBeam GetBeam(int _index)
        {
            // The index runs from 0 to NumberOfBeams - 1; any other index makes the list throw
            // ArgumentOutOfRangeException.
            return mBeams[_index];
        }

        public void ApplyBeams(IEnumerable<IBeam> _beams)
        {
            mBeams = _beams.ToList();
        }

        public void ApplyApplicationSetups(IEnumerable<IApplicationSetup> _application_setups)
        {
            mApplicationSetups = _application_setups.ToList();
        }

        public void AddDose(IDose _dose)
        {
            AddOnce(mDoses, _dose);
        }

        public void AddRTImage(IRTImage _rt_image)
        {
            AddOnce(mRTImages, _rt_image);
        }
    }
}
