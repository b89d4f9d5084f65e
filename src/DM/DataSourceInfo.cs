namespace DM
{
    /// <summary>
    /// One source an object was read from: its kind ("file stream" or "xml stream") and its file.
    /// </summary>
    public class DataSourceInfo : IDataSourceInfo
    {
        public string SourceType { get; set; }
        public string RootSource { get; set; }
        public string RelativeSource { get; set; }
        public bool SourceAvailable { get; set; }
    }
}
