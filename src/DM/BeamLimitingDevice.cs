using System.Collections.Generic;
using System.Linq;

namespace DM
{
    public class BeamLimitingDevice : IBeamLimitingDevice
    {
        public RTBeamLimitingDeviceType Type { get; set; }
        /// <summary>
        /// One pair unless the file says otherwise, as for a pair of jaws.
        /// </summary>
        public int NumberOfLeafJawPairs { get; set; } = 1;
        public IReadOnlyList<double> LeafPositionBoundaries { get; private set; } = new double[0];

        public void ApplyLeafPositionBoundaries(IEnumerable<double> _boundaries)
        {
            LeafPositionBoundaries = _boundaries.ToArray();
        }
    }
}
