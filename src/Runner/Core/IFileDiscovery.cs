namespace Runner.Core
{
    /// <summary>
    /// Finds the files below a folder that match a pattern and an extension.
    /// </summary>
    public interface IFileDiscovery
    {
        string[] FindFiles(string rootpath, string patternForFile, string extension);
    }
}
