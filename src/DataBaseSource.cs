using System.IO;
using System.Linq;
using BLCommon;
using DM;
using System;


namespace Pop
{
  /// <summary>
  /// Exposes one database record as an XML string source; the file properties come from the
  /// record's first file, and are empty for a record without files.
  /// </summary>
  public class DataBaseSource : IDataSource
  {
    public DataBaseSource(DbObject _db_object, string _source_root, string _source_relative)
    {
      SourceType = "xml stream";
      XmlString = _db_object.Data;
      ObjectID = _db_object.ID;
      FileProperties = new DM.FileProperties
      {
        Path = new DM.FilePath(_source_root, _source_relative),
        Size = _db_object.Files.FirstOrDefault()?.Size.Value ?? 0,
        CheckSum = _db_object.Files.FirstOrDefault()?.Checksum,
        ModifiedAt = _db_object.Files.FirstOrDefault()?.DateTime.Value ?? default(DateTime),
      }; 
    }

    public long? ObjectID { get; }
    public Stream Stream { get; set; }
    public string SourceType { get; set; }
    public string XmlString { get; set; }

    public DM.FileProperties FileProperties {get; private set;}

  }
}
