/*
 * Plain review data of a plan; it has no DataCommon base, so it has no ObjectID, completeness or
 * sources.
 */
using System;

namespace DM
{
    public class ApprovalModule : IApprovalModule
    {
        public ApprovalStatus ApprovalStatus { get; set; }
        public DateTime? ReviewDateTime { get; set; }
        public string ReviewerName { get; set; }
    }
}
