/*
 * One control point of a beam, holding at most one device position per device type because
 * positions sit in a dictionary keyed by that type. Its angle and meterset weight are nullable and
 * stay null until set.
 */
using System.Collections.Generic;

namespace DM
{
    public class ControlPoint : DataCommon, IControlPoint
    {
        private Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition> mPositions = new Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition>();

        public int ControlPointIndex { get; set; }
        public GantryRotationDirection ControlPointGantryRotationDirection { get; set; }
        public double? GantryAngle { get; set; }
        public double? CumulativeMetersetWeight { get; set; }
        public IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevicePosition> BeamLimitingDevicePositions => mPositions;

        /// <summary>
        /// A second position of the same device type replaces the first.
        /// </summary>
        public void AddBeamLimitingDevicePosition(IBeamLimitingDevicePosition _position)
        {
            mPositions[_position.Type] = _position;
        }
    }
}
