using System;
using System.IO;
using System.Threading;
using BLCommon;
using DM;
using Pop;

namespace Pop.Tests
{
    /// <summary>
    /// The DICOM files under data/ (made by data/make_data.py) and a folder load as a program joins
    /// the parts.
    /// </summary>
    static class TestData
    {
        public const string Root = "1.2.826.0.1.3680043.10.999.";
        public static string Sample => Path.Combine(AppContext.BaseDirectory, "data", "sample");
        public static string Extra => Path.Combine(AppContext.BaseDirectory, "data", "extra");

        public static DataModel LoadFolder(string _folder, InMemoryDatabase _database = null, LoadingInformations _informations = null,
            IAction _action = null, CancellationToken _token = default(CancellationToken))
        {
            var model = new DataModel();
            var database = _database ?? new InMemoryDatabase();
            new Loader().LoadDICOMFromFolder(new FolderFiles(_folder), model, _action, new ObjectMap(database), _token,
                database, database, new FilePathCollector(null), _informations ?? new LoadingInformations(), 10);
            return model;
        }

        /// <summary>
        /// A new folder holding copies of the named files.
        /// </summary>
        public static string CopyToTemp(string _from, params string[] _files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "poptest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var file in _files)
                File.Copy(Path.Combine(_from, file), Path.Combine(folder, file));
            return folder;
        }
    }
}
