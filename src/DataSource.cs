/*
 * Describes a file-backed data source whose read-only stream is opened lazily from the file
 * properties' full path.
 */
using System;
using System.IO;
using DM;

namespace Pop
{
  public class DataSource : IDataSource
  {
    public DataSource(string _source_type, DM.FileProperties _file_properties)
    {
      FileProperties = _file_properties;
      SourceType = _source_type;
    }

    /// <summary>
    /// Never assigned, so it is always null.
    /// </summary>
    public long? ObjectID { get; }
    /// <summary>
    /// The first access opens the file. If opening fails, a warning is logged and null is returned,
    /// and since mStream stays null, each later access tries again.
    /// </summary>
    public Stream Stream
    {
      get
      {
        if (mStream == null)
        {
          Stream = CreateStream(FileProperties.Path.FullPath());
        }

        return mStream;
      }
      private set
      {
        if (mStream != value)
        {
          mStream = value;
        }
      }
    }
    public string SourceType { get; set; }
    public DM.FileProperties FileProperties { get; }
    public string XmlString { get { throw new System.NotImplementedException(); } set { throw new System.NotImplementedException(); } }

    private Stream CreateStream(string _file)
    {
      FileStream fileStream = null;
      try
      {
        fileStream = new FileStream(_file, System.IO.FileMode.Open, System.IO.FileAccess.Read);
      }
      catch (Exception e)
      {
        Log.LogManager.GetLogger().Warn(e);
        return null;
      }
      return fileStream;
    }

    Stream mStream;
  }
}
