/*
 * Wraps database records and turns them lazily into data sources, one per attached file, or one
 * for a record that has no files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BLCommon;


namespace Pop
{
  public class DataBaseSourceList : IDataSourceList
  {
    public DataBaseSourceList(IEnumerable<DbObject> _data_objects)
    {
      DB_DataObjects = _data_objects;
    }

    /// <summary>
    /// Counts records, not sources: a record with three files counts once but yields three sources.
    /// </summary>
    public long Count
    {
      get
      {
        return DB_DataObjects.Count();
      }
    }

    public IEnumerable<IDataSource> DataSources()
    {
      foreach (var db_object in DB_DataObjects)
      {
        if (db_object.Files.Any())
        {
          foreach (var db_object_file in db_object.Files)
          {
            yield return new DataBaseSource(db_object, db_object_file.Folder.Path, db_object_file.Path);
          }
        }
        else
        {
          yield return new DataBaseSource(db_object, "database", "database");
        }
      }
    }

    IEnumerable<DbObject> DB_DataObjects { get; set; }
  }
}
