/*
 * Identifies a DICOM data element by its 16-bit group and element numbers, and gives it value
 * equality so that a tag built while reading a file matches the shared static constants below. The
 * two numbers are set once in the constructor and only read afterward. Equals(TagType),
 * Equals(object), the two operators and GetHashCode all compare the same pair, which keeps
 * instances consistent as dictionary or hash set keys.
 */
namespace Pop
{
  using System;

  /// <summary>
  /// Sealed, so an object that casts to TagType is never a subclass with extra state, and comparing
  /// Group and Element alone is a complete equality test.
  /// </summary>
  public sealed class TagType : IEquatable<TagType>
  {
    /// <summary>
    /// Accepts any pair of 16-bit values and does not check it against the known tags. For example,
    /// new TagType(0x0028, 0x0010) is equal to Rows under ==, Equals and GetHashCode, although it
    /// is a different object.
    /// </summary>
    public TagType(UInt16 _group, UInt16 _element)
    {
      Group = _group;
      Element = _element;
    }

    // The DICOM tags the loaders read, with their group and element from the DICOM standard.
    public static readonly TagType ApplicationSetupName = new TagType(0x300A, 0x0236);
    /// <summary>
    /// Each constant is its own instance, but equality compares only the numbers. A tag read from
    /// data therefore matches these constants through == or Equals without needing to be the same
    /// reference.
    /// </summary>
    public static readonly TagType ApplicationSetupNumber = new TagType(0x300A, 0x0234);
    public static readonly TagType ApplicationSetupSequence = new TagType(0x300A, 0x0230);
    public static readonly TagType ApplicationSetupType = new TagType(0x300A, 0x0232);
    public static readonly TagType ApprovalStatus = new TagType(0x300E, 0x0002);
    public static readonly TagType BeamDescription = new TagType(0x300A, 0x00C3);
    public static readonly TagType BeamLimitingDevicePositionSequence = new TagType(0x300A, 0x011A);
    public static readonly TagType BeamLimitingDeviceSequence = new TagType(0x300A, 0x00B6);
    public static readonly TagType BeamName = new TagType(0x300A, 0x00C2);
    public static readonly TagType BeamNumber = new TagType(0x300A, 0x00C0);
    public static readonly TagType BeamSequence = new TagType(0x300A, 0x00B0);
    public static readonly TagType BeamType = new TagType(0x300A, 0x00C4);
    public static readonly TagType BrachyTreatmentType = new TagType(0x300A, 0x0202);
    public static readonly TagType Columns = new TagType(0x0028, 0x0011);
    public static readonly TagType ContourData = new TagType(0x3006, 0x0050);
    public static readonly TagType ContourGeometricType = new TagType(0x3006, 0x0042);
    public static readonly TagType ContourImageSequence = new TagType(0x3006, 0x0016);
    public static readonly TagType ContourSequence = new TagType(0x3006, 0x0040);
    public static readonly TagType ControlPointIndex = new TagType(0x300A, 0x0112);
    public static readonly TagType ControlPointSequence = new TagType(0x300A, 0x0111);
    public static readonly TagType CumulativeMetersetWeight = new TagType(0x300A, 0x0134);
    public static readonly TagType DoseComment = new TagType(0x3004, 0x0006);
    public static readonly TagType DoseGridScaling = new TagType(0x3004, 0x000E);
    public static readonly TagType DoseSummationType = new TagType(0x3004, 0x000A);
    public static readonly TagType DoseType = new TagType(0x3004, 0x0004);
    public static readonly TagType DoseUnits = new TagType(0x3004, 0x0002);
    public static readonly TagType FrameIncrementPointer = new TagType(0x0028, 0x0009);
    public static readonly TagType FrameOfReferenceUID = new TagType(0x0020, 0x0052);
    public static readonly TagType GantryAngle = new TagType(0x300A, 0x011E);
    public static readonly TagType GantryRotationDirection = new TagType(0x300A, 0x011F);
    public static readonly TagType GridFrameOffsetVector = new TagType(0x3004, 0x000C);
    public static readonly TagType ImageOrientationPatient = new TagType(0x0020, 0x0037);
    public static readonly TagType ImagePositionPatient = new TagType(0x0020, 0x0032);
    public static readonly TagType ImageType = new TagType(0x0008, 0x0008);
    public static readonly TagType InstanceCreationDate = new TagType(0x0008, 0x0012);
    public static readonly TagType InstanceCreationTime = new TagType(0x0008, 0x0013);
    public static readonly TagType IonBeamSequence = new TagType(0x300A, 0x03A2);
    public static readonly TagType IsocenterPosition = new TagType(0x300A, 0x012C);
    public static readonly TagType LeafJawPositions = new TagType(0x300A, 0x011C);
    public static readonly TagType LeafPositionBoundaries = new TagType(0x300A, 0x00BE);
    public static readonly TagType Modality = new TagType(0x0008, 0x0060);
    public static readonly TagType NumberOfFrames = new TagType(0x0028, 0x0008);
    public static readonly TagType NumberOfLeafJawPairs = new TagType(0x300A, 0x00BC);
    public static readonly TagType PatientBirthDate = new TagType(0x0010, 0x0030);
    public static readonly TagType PatientBirthTime = new TagType(0x0010, 0x0032);
    public static readonly TagType PatientID = new TagType(0x0010, 0x0020);
    public static readonly TagType PatientName = new TagType(0x0010, 0x0010);
    public static readonly TagType PixelSpacing = new TagType(0x0028, 0x0030);
    public static readonly TagType PlanIntent = new TagType(0x300A, 0x000A);
    public static readonly TagType ROIContourSequence = new TagType(0x3006, 0x0039);
    public static readonly TagType ROIDisplayColor = new TagType(0x3006, 0x002A);
    public static readonly TagType ROIName = new TagType(0x3006, 0x0026);
    public static readonly TagType ROINumber = new TagType(0x3006, 0x0022);
    public static readonly TagType ROIObservationLabel = new TagType(0x3006, 0x0085);
    public static readonly TagType RTBeamLimitingDeviceType = new TagType(0x300A, 0x00B8);
    public static readonly TagType RTImageDescription = new TagType(0x3002, 0x0004);
    public static readonly TagType RTImageLabel = new TagType(0x3002, 0x0002);
    public static readonly TagType RTImageName = new TagType(0x3002, 0x0003);
    public static readonly TagType RTPlanDate = new TagType(0x300A, 0x0006);
    public static readonly TagType RTPlanDescription = new TagType(0x300A, 0x0004);
    public static readonly TagType RTPlanLabel = new TagType(0x300A, 0x0002);
    public static readonly TagType RTPlanName = new TagType(0x300A, 0x0003);
    public static readonly TagType RTPlanTime = new TagType(0x300A, 0x0007);
    public static readonly TagType RTROIInterpretedType = new TagType(0x3006, 0x00A4);
    public static readonly TagType RTROIObservationsSequence = new TagType(0x3006, 0x0080);
    public static readonly TagType RTReferencedSeriesSequence = new TagType(0x3006, 0x0014);
    public static readonly TagType RTReferencedStudySequence = new TagType(0x3006, 0x0012);
    public static readonly TagType RadiationType = new TagType(0x300A, 0x00C6);
    public static readonly TagType ReferencedBeamNumber = new TagType(0x300C, 0x0006);
    public static readonly TagType ReferencedBeamSequence = new TagType(0x300C, 0x0004);
    public static readonly TagType ReferencedFractionGroupNumber = new TagType(0x300C, 0x0022);
    public static readonly TagType ReferencedFractionGroupSequence = new TagType(0x300C, 0x0020);
    public static readonly TagType ReferencedFrameOfReferenceSequence = new TagType(0x3006, 0x0010);
    public static readonly TagType ReferencedFrameOfReferenceUID = new TagType(0x3006, 0x0024);
    public static readonly TagType ReferencedROINumber = new TagType(0x3006, 0x0084);
    public static readonly TagType ReferencedRTPlanSequence = new TagType(0x300C, 0x0002);
    public static readonly TagType ReferencedSOPClassUID = new TagType(0x0008, 0x1150);
    public static readonly TagType ReferencedSOPInstanceUID = new TagType(0x0008, 0x1155);
    public static readonly TagType ReferencedStructureSetSequence = new TagType(0x300C, 0x0060);
    public static readonly TagType ReviewDate = new TagType(0x300E, 0x0004);
    public static readonly TagType ReviewTime = new TagType(0x300E, 0x0005);
    public static readonly TagType ReviewerName = new TagType(0x300E, 0x0008);
    public static readonly TagType Rows = new TagType(0x0028, 0x0010);
    public static readonly TagType SOPClassUID = new TagType(0x0008, 0x0016);
    public static readonly TagType SOPInstanceUID = new TagType(0x0008, 0x0018);
    public static readonly TagType SeriesDate = new TagType(0x0008, 0x0021);
    public static readonly TagType SeriesDescription = new TagType(0x0008, 0x103E);
    public static readonly TagType SeriesInstanceUID = new TagType(0x0020, 0x000E);
    public static readonly TagType SeriesNumber = new TagType(0x0020, 0x0011);
    public static readonly TagType SeriesTime = new TagType(0x0008, 0x0031);
    public static readonly TagType SliceLocation = new TagType(0x0020, 0x1041);
    public static readonly TagType SliceThickness = new TagType(0x0018, 0x0050);
    public static readonly TagType StructureSetDate = new TagType(0x3006, 0x0008);
    public static readonly TagType StructureSetDescription = new TagType(0x3006, 0x0006);
    public static readonly TagType StructureSetName = new TagType(0x3006, 0x0004);
    public static readonly TagType StructureSetROISequence = new TagType(0x3006, 0x0020);
    public static readonly TagType StructureSetTime = new TagType(0x3006, 0x0009);

    /// <summary>
    /// Covers the full 0 to 65535 range. The private setter is called only from the constructor, so
    /// an instance never changes after construction and its hash stays valid while it is stored as
    /// a key.
    /// </summary>
    public UInt16 Group { get; private set; }

    public UInt16 Element { get; private set; }

    /// <summary>
    /// The reference check returns early when an object is compared with itself, such as a constant
    /// with itself. A null argument returns false. Otherwise the result depends only on the two
    /// numbers, so the order of the field comparisons does not matter.
    /// </summary>
    public bool Equals(TagType other)
    {
      if (ReferenceEquals(this, other)) return true;
      if (ReferenceEquals(other, null)) return false;
      return Element == other.Element && Group == other.Group;
    }

    public override bool Equals(object obj)
    {
      // as yields null for an argument that is not a TagType, and the typed overload turns that
      // null into false. Comparing with a string or a boxed number therefore returns false instead
      // of throwing.
      return Equals(obj as TagType);
    }

    public static bool operator ==(TagType e1, TagType e2)
    {
      // A null left operand is handled here because calling Equals on it would throw. Two nulls
      // are equal, and null never equals an instance. A null right operand passes through to
      // Equals, which returns false.
      if (ReferenceEquals(e1, null)) return ReferenceEquals(e2, null);
      return e1.Equals(e2);
    }

    public static bool operator !=(TagType e1, TagType e2)
    {
      // Defined as the negation of ==, so the two operators always give opposite answers,
      // including for null operands.
      return !(e1 == e2);
    }

    public override int GetHashCode()
    {
      // Packs the pair into one 32-bit value, with the group in the upper 16 bits and the element
      // in the lower 16, so distinct tags always get distinct hashes. For ApplicationSetupName,
      // 0x300A << 16 is 0x300A0000, and adding 0x0236 gives 0x300A0236. The addition cannot carry,
      // because the lower 16 bits are zero before it. A group of 0x8000 or more sets the sign bit
      // after promotion to int, which gives a negative hash.
      return (Group << 16) + Element;
    }
  }
}
