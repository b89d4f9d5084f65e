/*
 * Holds one device's leaf or jaw positions; SetLeafJawPositions copies the sequence into a new
 * array that replaces the earlier one, and the list starts empty rather than null.
 */
using System.Collections.Generic;
using System.Linq;

namespace DM
{
    public class BeamLimitingDevicePosition : IBeamLimitingDevicePosition
    {
        public RTBeamLimitingDeviceType Type { get; set; }
        public IReadOnlyList<double> LeafJawPositions { get; private set; } = new double[0];

        public void SetLeafJawPositions(IEnumerable<double> _positions)
        {
            LeafJawPositions = _positions.ToArray();
        }
    }
}
