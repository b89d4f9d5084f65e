// Stand-in for a folder row of the program's entity model: a root folder that files were loaded
// from.
namespace BLCommon
{
    public class DbFolder
    {
        public string Path { get; set; }
    }
}
