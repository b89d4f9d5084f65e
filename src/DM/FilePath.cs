namespace DM
{
    /// <summary>
    /// A file given as a root folder and a path relative to it.
    /// </summary>
    public struct FilePath
    {
        public FilePath(string _root, string _relative)
        {
            Root = _root;
            Relative = _relative;
        }

        public string Root { get; }
        public string Relative { get; }

        public string FullPath()
        {
            return System.IO.Path.Combine(Root ?? string.Empty, Relative ?? string.Empty);
        }

        public override string ToString()
        {
            return FullPath();
        }
    }
}
