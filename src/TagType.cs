namespace Pop
{
  using System;

  /// <summary>
  /// Sealed, so equality never has to consider derived types.
  /// </summary>
  public sealed class TagType : IEquatable<TagType>
  {
    public TagType(UInt16 _group, UInt16 _element)
    {
      Group = _group;
      Element = _element;
    }

    public UInt16 Group { get; private set; }

    public UInt16 Element { get; private set; }

    public bool Equals(TagType other)
    {
      if (ReferenceEquals(this, other)) return true;
      if (ReferenceEquals(other, null)) return false;
      return Element == other.Element && Group == other.Group;
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as TagType);
    }

    public static bool operator ==(TagType e1, TagType e2)
    {
      // Null only equals null, and checking first stops a null left side from throwing.
      if (ReferenceEquals(e1, null)) return ReferenceEquals(e2, null);
      return e1.Equals(e2);
    }

    public static bool operator !=(TagType e1, TagType e2)
    {
      return !(e1 == e2);
    }

    public override int GetHashCode()
    {
      // Group fills the high 16 bits and Element the low 16, so distinct tags get distinct hashes;
      // e.g. group 0x0010, element 0x0020 gives 0x00100020.
      return (Group << 16) + Element;
    }
  }
}
