/*
 * Holds one beam's settings together with its devices, control points, doses and RT images.
 * Devices and control points are replaced as a whole by the Apply methods, so each call drops what
 * an earlier call set. Doses and RT images only grow, through AddOnce, which skips null and
 * repeats. Those two lists are read through ReadOnly, so a caller gets a copy taken under the
 * list's lock.
 */
using System.Collections.Generic;
using System.Linq;

namespace DM
{
    public class Beam : DataCommon, IBeam
    {
        private Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice> mBeamLimitingDevices = new Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice>();
        private Dictionary<int, IControlPoint> mControlPoints = new Dictionary<int, IControlPoint>();
        private List<IDose> mDoses = new List<IDose>();
        private List<IRTImage> mRTImages = new List<IRTImage>();

        public int BeamNumber { get; set; }
        public string BeamName { get; set; }
        public string BeamDescription { get; set; }
        public RadiationType RadiationType { get; set; }
        public DicomBeamType BeamType { get; set; }
        public BeamTechniqueType BeamTechnique { get; set; }
        public IReadOnlyDictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice> BeamLimitingDevices => mBeamLimitingDevices;
        public IReadOnlyDictionary<int, IControlPoint> ControlPoints => mControlPoints;
        public IReadOnlyList<IDose> Doses => ReadOnly(mDoses);
        public IReadOnlyList<IRTImage> RTImages => ReadOnly(mRTImages);

        /// <summary>
        /// A second device of the same type replaces the first.
        /// </summary>
        public void ApplyBeamLimitingDevices(IEnumerable<IBeamLimitingDevice> _devices)
        {
            // Example: devices X, Y and X2, where X2 is of type X, give {X: X2, Y}. The dictionary
            // is built aside and then swapped in whole.
            var devices = new Dictionary<RTBeamLimitingDeviceType, IBeamLimitingDevice>();
            foreach (var device in _devices)
                devices[device.Type] = device;
            mBeamLimitingDevices = devices;
        }

        public void ApplyControlPoints(IEnumerable<IControlPoint> _control_points)
        {
            // Keys are positions in the given sequence, not ControlPointIndex: points with indexes
            // 5, 6 and 7 get keys 0, 1 and 2.
            mControlPoints = _control_points.Select((control_point, index) => new { control_point, index })
                .ToDictionary(item => item.index, item => item.control_point);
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
