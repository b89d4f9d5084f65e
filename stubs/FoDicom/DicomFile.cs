// Stand-in for fo-dicom's DicomFile: opens a DICOM Part 10 stream (preamble, "DICM", explicit VR
// file meta group) and parses its dataset in explicit or implicit VR little endian, written for
// this project. Pixel data is skipped.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Dicom
{
    public class DicomFile
    {
        private const uint mUndefinedLength = 0xFFFFFFFF;
        private const string mImplicitLittleEndian = "1.2.840.10008.1.2";
        private const string mExplicitBigEndian = "1.2.840.10008.1.2.2";
        // Unknown text VR used for implicit VR elements that are not in mImplicitVRs.
        private const string mImplicitText = "??";

        // Explicit VRs with 2 reserved bytes and a 4-byte length.
        private static readonly HashSet<string> mLongVRs = new HashSet<string>
        {
            "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV"
        };

        // The SQ, US and AT tags of the project's tag list; any other implicit VR element is text.
        private static readonly Dictionary<DicomTag, string> mImplicitVRs = BuildImplicitVRs(new (ushort, ushort, string)[]
        {
            (0x0028, 0x0009, "AT"), (0x0028, 0x0010, "US"), (0x0028, 0x0011, "US"),
            (0x3006, 0x0010, "SQ"), (0x3006, 0x0012, "SQ"), (0x3006, 0x0014, "SQ"), (0x3006, 0x0016, "SQ"),
            (0x3006, 0x0020, "SQ"), (0x3006, 0x0039, "SQ"), (0x3006, 0x0040, "SQ"), (0x3006, 0x0080, "SQ"),
            (0x300A, 0x00B0, "SQ"), (0x300A, 0x00B6, "SQ"), (0x300A, 0x0111, "SQ"), (0x300A, 0x011A, "SQ"),
            (0x300A, 0x0230, "SQ"), (0x300A, 0x03A2, "SQ"), (0x300C, 0x0002, "SQ"), (0x300C, 0x0004, "SQ"),
            (0x300C, 0x0020, "SQ"), (0x300C, 0x0060, "SQ")
        });

        public DicomDataset Dataset { get; private set; }

        private DicomFile(DicomDataset _dataset)
        {
            Dataset = _dataset;
        }

        public static DicomFile Open(Stream _stream)
        {
            if (_stream == null)
            {
                throw new ArgumentNullException(nameof(_stream));
            }
            MemoryStream lCopy = new MemoryStream();
            _stream.CopyTo(lCopy);
            byte[] lData = lCopy.ToArray();
            if (lData.Length < 132 || Encoding.ASCII.GetString(lData, 128, 4) != "DICM")
            {
                throw new InvalidDataException("Not a DICOM Part 10 stream: no \"DICM\" after the 128-byte preamble.");
            }

            // File meta group: group 0002, always explicit VR little endian.
            int lPos = 132;
            DicomDataset lMeta = new DicomDataset();
            while (lPos + 4 <= lData.Length && ReadUInt16(lData, lPos) == 0x0002)
            {
                ParseElement(lData, ref lPos, lData.Length, true, lMeta);
            }
            string lSyntax = lMeta.Get<string>(new DicomTag(0x0002, 0x0010), "");
            if (lSyntax == mExplicitBigEndian)
            {
                throw new NotSupportedException("Explicit VR big endian is not supported.");
            }

            // The file meta group parsed above is dropped here, whereas fo-dicom keeps it on the
            // DicomFile as FileMetaInfo.
            DicomDataset lDataset = new DicomDataset();
            // Any transfer syntax other than implicit VR little endian, a deflated one included,
            // is read here as uncompressed explicit VR little endian; fo-dicom inflates a deflated
            // dataset before parsing it.
            ParseDataset(lData, ref lPos, lData.Length, lSyntax != mImplicitLittleEndian, lDataset);
            return new DicomFile(lDataset);
        }

        private static Dictionary<DicomTag, string> BuildImplicitVRs((ushort, ushort, string)[] _rows)
        {
            Dictionary<DicomTag, string> lTable = new Dictionary<DicomTag, string>();
            foreach ((ushort, ushort, string) lRow in _rows)
            {
                lTable[new DicomTag(lRow.Item1, lRow.Item2)] = lRow.Item3;
            }
            return lTable;
        }

        // Parses elements into _dataset until _end or an item delimiter (FFFE,E00D).
        private static void ParseDataset(byte[] _data, ref int _pos, int _end, bool _explicit, DicomDataset _dataset)
        {
            while (_pos < _end)
            {
                if (ReadUInt16(_data, _pos) == 0xFFFE)
                {
                    ushort lDelimiter = ReadUInt16(_data, _pos + 2);
                    CheckLength(_data, _pos, 8, _end);
                    _pos += 8;
                    if (lDelimiter == 0xE00D)
                    {
                        return;
                    }
                    continue;
                }
                ParseElement(_data, ref _pos, _end, _explicit, _dataset);
            }
        }

        private static void ParseElement(byte[] _data, ref int _pos, int _end, bool _explicit, DicomDataset _dataset)
        {
            CheckLength(_data, _pos, 8, _end);
            DicomTag lTag = new DicomTag(ReadUInt16(_data, _pos), ReadUInt16(_data, _pos + 2));
            _pos += 4;
            string lVR;
            uint lLength;
            if (_explicit)
            {
                lVR = Encoding.ASCII.GetString(_data, _pos, 2);
                if (mLongVRs.Contains(lVR))
                {
                    CheckLength(_data, _pos, 8, _end);
                    lLength = ReadUInt32(_data, _pos + 4);
                    _pos += 8;
                }
                else
                {
                    lLength = ReadUInt16(_data, _pos + 2);
                    _pos += 4;
                }
            }
            else
            {
                lLength = ReadUInt32(_data, _pos);
                _pos += 4;
                // Unlike fo-dicom, which takes the VR of any implicit VR tag from its full data
                // dictionary, this stub knows only the tags in mImplicitVRs and gives every other
                // tag the unknown text VR, whatever its real type.
                if (!mImplicitVRs.TryGetValue(lTag, out lVR))
                {
                    lVR = mImplicitText;
                }
            }

            bool lPixelData = lTag.Group == 0x7FE0 && lTag.Element == 0x0010;
            if (lLength == mUndefinedLength && (lPixelData || (_explicit && lVR != "SQ" && lVR != "UN")))
            {
                SkipFragments(_data, ref _pos, _end);
                return;
            }
            if (lVR == "SQ" || lLength == mUndefinedLength)
            {
                // UN of undefined length holds an implicit VR little endian sequence.
                DicomSequence lSequence = ParseSequence(_data, ref _pos, lLength, _end, _explicit && lVR != "UN");
                _dataset.Add(lTag, "SQ", lSequence);
                return;
            }
            CheckLength(_data, _pos, lLength, _end);
            if (!lPixelData)
            {
                byte[] lValue = new byte[lLength];
                Array.Copy(_data, _pos, lValue, 0, (int)lLength);
                _dataset.Add(lTag, lVR, lValue);
            }
            _pos += (int)lLength;
        }

        private static DicomSequence ParseSequence(byte[] _data, ref int _pos, uint _length, int _end, bool _explicit)
        {
            int lEnd = _end;
            if (_length != mUndefinedLength)
            {
                CheckLength(_data, _pos, _length, _end);
                lEnd = _pos + (int)_length;
            }
            DicomSequence lSequence = new DicomSequence();
            while (_pos < lEnd)
            {
                CheckLength(_data, _pos, 8, lEnd);
                ushort lGroup = ReadUInt16(_data, _pos);
                ushort lElement = ReadUInt16(_data, _pos + 2);
                uint lItemLength = ReadUInt32(_data, _pos + 4);
                _pos += 8;
                if (lGroup == 0xFFFE && lElement == 0xE0DD)
                {
                    break;
                }
                if (lGroup != 0xFFFE || lElement != 0xE000)
                {
                    throw new InvalidDataException(string.Format("Expected a sequence item at offset {0}, found ({1:X4},{2:X4}).", _pos - 8, lGroup, lElement));
                }
                DicomDataset lItem = new DicomDataset();
                if (lItemLength == mUndefinedLength)
                {
                    ParseDataset(_data, ref _pos, lEnd, _explicit, lItem);
                }
                else
                {
                    CheckLength(_data, _pos, lItemLength, lEnd);
                    int lItemEnd = _pos + (int)lItemLength;
                    ParseDataset(_data, ref _pos, lItemEnd, _explicit, lItem);
                    _pos = lItemEnd;
                }
                lSequence.Items.Add(lItem);
            }
            if (_length != mUndefinedLength)
            {
                _pos = lEnd;
            }
            return lSequence;
        }

        // Skips encapsulated fragments: items (FFFE,E000) up to the sequence delimiter (FFFE,E0DD).
        private static void SkipFragments(byte[] _data, ref int _pos, int _end)
        {
            while (true)
            {
                CheckLength(_data, _pos, 8, _end);
                ushort lGroup = ReadUInt16(_data, _pos);
                ushort lElement = ReadUInt16(_data, _pos + 2);
                uint lLength = ReadUInt32(_data, _pos + 4);
                _pos += 8;
                if (lGroup == 0xFFFE && lElement == 0xE0DD)
                {
                    return;
                }
                if (lGroup != 0xFFFE || lElement != 0xE000)
                {
                    throw new InvalidDataException(string.Format("Expected a fragment item at offset {0}, found ({1:X4},{2:X4}).", _pos - 8, lGroup, lElement));
                }
                CheckLength(_data, _pos, lLength, _end);
                _pos += (int)lLength;
            }
        }

        private static void CheckLength(byte[] _data, int _pos, uint _length, int _end)
        {
            if ((long)_pos + _length > Math.Min(_end, _data.Length))
            {
                throw new EndOfStreamException(string.Format("DICOM data truncated: {0} bytes needed at offset {1}.", _length, _pos));
            }
        }

        private static ushort ReadUInt16(byte[] _data, int _pos)
        {
            CheckLength(_data, _pos, 2, _data.Length);
            return BinaryPrimitives.ReadUInt16LittleEndian(new ReadOnlySpan<byte>(_data, _pos, 2));
        }

        private static uint ReadUInt32(byte[] _data, int _pos)
        {
            CheckLength(_data, _pos, 4, _data.Length);
            return BinaryPrimitives.ReadUInt32LittleEndian(new ReadOnlySpan<byte>(_data, _pos, 4));
        }
    }
}
