// Stand-in for fo-dicom's DicomDataset: the elements of a dataset or sequence item, kept as VR and
// raw little endian bytes and converted on Get, written for this project.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Dicom
{
    public class DicomDataset
    {
        // Text VRs whose value is never split at backslashes.
        private static readonly HashSet<string> mSingleTextVRs = new HashSet<string> { "LT", "ST", "UT", "UR" };
        // Binary VRs; any other VR (and the implicit VR "??") is text.
        private static readonly HashSet<string> mBinaryVRs = new HashSet<string>
        {
            "AT", "FD", "FL", "OB", "OD", "OF", "OL", "OV", "OW", "SL", "SS", "SV", "UL", "UN", "US", "UV"
        };
        private static readonly Encoding mStrictUtf8 = new UTF8Encoding(false, true);

        private readonly Dictionary<DicomTag, string> mVRs = new Dictionary<DicomTag, string>();
        // byte[] for plain elements, DicomSequence for SQ elements.
        private readonly Dictionary<DicomTag, object> mValues = new Dictionary<DicomTag, object>();

        internal DicomDataset()
        {
        }

        internal void Add(DicomTag _tag, string _vr, object _value)
        {
            mVRs[_tag] = _vr;
            mValues[_tag] = _value;
        }

        public bool Contains(DicomTag _tag)
        {
            return mValues.ContainsKey(_tag);
        }

        public T Get<T>(DicomTag _tag, int _n)
        {
            T lValue;
            if (!TryGet(_tag, _n, out lValue))
            {
                throw new KeyNotFoundException(string.Format("No value {0} for tag ({1:X4},{2:X4}).", _n, _tag.Group, _tag.Element));
            }
            return lValue;
        }

        public T Get<T>(DicomTag _tag, T _default_value)
        {
            return Get(_tag, 0, _default_value);
        }

        public T Get<T>(DicomTag _tag, int _n, T _default_value)
        {
            T lValue;
            return TryGet(_tag, _n, out lValue) ? lValue : _default_value;
        }

        // False when the tag or the n-th value is missing; throws when the value does not convert.
        private bool TryGet<T>(DicomTag _tag, int _n, out T _value)
        {
            _value = default(T);
            Type lType = typeof(T);
            object lRaw;
            if (!mValues.TryGetValue(_tag, out lRaw))
            {
                return false;
            }
            string lVR = mVRs[_tag];
            DicomSequence lSequence = lRaw as DicomSequence;
            if (lSequence != null || lType == typeof(DicomSequence))
            {
                if (lSequence == null || lType != typeof(DicomSequence))
                {
                    throw new InvalidCastException("Only an SQ element converts to DicomSequence, and only to it.");
                }
                if (_n != 0)
                {
                    return false;
                }
                _value = (T)(object)lSequence;
                return true;
            }

            object[] lValues = Decode(lVR, (byte[])lRaw);
            // Only int[] and double[] come back with every value. Any other array type, such as
            // string[], goes on to the single-value path and throws, whereas fo-dicom's Get
            // returns all the values.
            if (lType == typeof(int[]) || lType == typeof(double[]))
            {
                Type lElementType = lType.GetElementType();
                Array lArray = Array.CreateInstance(lElementType, lValues.Length);
                for (int i = 0; i < lValues.Length; i++)
                {
                    lArray.SetValue(Convert(lValues[i], lVR, lElementType), i);
                }
                _value = (T)(object)lArray;
                return true;
            }
            if (_n < 0 || _n >= lValues.Length)
            {
                return false;
            }
            if (lType != typeof(string) && "".Equals(lValues[_n]))
            {
                return false;
            }
            _value = (T)Convert(lValues[_n], lVR, lType);
            return true;
        }

        // Splits an element into its values: strings for text VRs, numbers or DicomTags for binary ones.
        private static object[] Decode(string _vr, byte[] _bytes)
        {
            if (!mBinaryVRs.Contains(_vr))
            {
                string lText = DecodeText(_bytes).TrimEnd('\0', ' ');
                if (lText.Trim().Length == 0)
                {
                    return new object[0];
                }
                string[] lParts = mSingleTextVRs.Contains(_vr) ? new string[] { lText } : lText.Split('\\');
                object[] lTexts = new object[lParts.Length];
                for (int i = 0; i < lParts.Length; i++)
                {
                    lTexts[i] = lParts[i].TrimEnd('\0', ' ').TrimStart(' ');
                }
                return lTexts;
            }
            int lSize = _vr == "US" || _vr == "SS" ? 2 : _vr == "FD" ? 8 : 4;
            object[] lValues = new object[_bytes.Length / lSize];
            for (int i = 0; i < lValues.Length; i++)
            {
                ReadOnlySpan<byte> lSpan = new ReadOnlySpan<byte>(_bytes, i * lSize, lSize);
                switch (_vr)
                {
                    case "US": lValues[i] = (long)BinaryPrimitives.ReadUInt16LittleEndian(lSpan); break;
                    case "SS": lValues[i] = (long)BinaryPrimitives.ReadInt16LittleEndian(lSpan); break;
                    case "UL": lValues[i] = (long)BinaryPrimitives.ReadUInt32LittleEndian(lSpan); break;
                    case "SL": lValues[i] = (long)BinaryPrimitives.ReadInt32LittleEndian(lSpan); break;
                    case "FL": lValues[i] = (double)BinaryPrimitives.ReadSingleLittleEndian(lSpan); break;
                    case "FD": lValues[i] = BinaryPrimitives.ReadDoubleLittleEndian(lSpan); break;
                    case "AT":
                        lValues[i] = new DicomTag(BinaryPrimitives.ReadUInt16LittleEndian(lSpan), BinaryPrimitives.ReadUInt16LittleEndian(lSpan.Slice(2)));
                        break;
                    // An OB, OW, UN or other VR not handled above either throws
                    // InvalidCastException here or, when it holds fewer bytes than its computed
                    // size, reads as having no values. fo-dicom instead reads such elements, for
                    // example as byte[].
                    default: throw new InvalidCastException("Values of VR " + _vr + " cannot be read.");
                }
            }
            return lValues;
        }

        /// <summary>
        /// Text is read as strict UTF-8, or as Latin-1 when that fails, whatever the dataset's
        /// Specific Character Set says; fo-dicom decodes by that attribute instead.
        /// </summary>
        private static string DecodeText(byte[] _bytes)
        {
            try
            {
                return mStrictUtf8.GetString(_bytes);
            }
            catch (DecoderFallbackException)
            {
                return Encoding.Latin1.GetString(_bytes);
            }
        }

        private static object Convert(object _value, string _vr, Type _type)
        {
            string lText = _value as string;
            if (_type == typeof(string) && !(_value is DicomTag))
            {
                return lText ?? System.Convert.ToString(_value, CultureInfo.InvariantCulture);
            }
            if (_type == typeof(int))
            {
                if (lText != null)
                {
                    return int.Parse(lText, NumberStyles.Integer, CultureInfo.InvariantCulture);
                }
                if (_value is long)
                {
                    return checked((int)(long)_value);
                }
            }
            if (_type == typeof(double))
            {
                if (lText != null)
                {
                    return double.Parse(lText, NumberStyles.Float, CultureInfo.InvariantCulture);
                }
                if (_value is long || _value is double)
                {
                    return System.Convert.ToDouble(_value, CultureInfo.InvariantCulture);
                }
            }
            if (_type == typeof(DateTime) && lText != null)
            {
                return ParseDateTime(lText, _vr);
            }
            if (_type == typeof(DicomTag) && _value is DicomTag)
            {
                return _value;
            }
            throw new InvalidCastException("A value of VR " + _vr + " does not convert to " + _type.Name + ".");
        }

        // DA gives a date, TM a time of day on DateTime.MinValue's date; text of unknown VR (implicit
        // VR) of eight digits is a date.
        private static DateTime ParseDateTime(string _text, string _vr)
        {
            if (_vr == "DA" || (_vr != "TM" && _text.Length == 8 && _text.IndexOf('.') < 0))
            {
                return DateTime.ParseExact(_text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
            return ParseTime(_text);
        }

        // TM: HH[MM[SS[.FFFFFF]]] as a time of day on DateTime.MinValue's date.
        private static DateTime ParseTime(string _text)
        {
            string[] lFormats = new string[] { "HH", "HHmm", "HHmmss", "HHmmss.FFFFFF" };
            return DateTime.MinValue.Add(DateTime.ParseExact(_text, lFormats, CultureInfo.InvariantCulture, DateTimeStyles.None).TimeOfDay);
        }
    }
}
