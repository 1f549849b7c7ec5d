namespace BelreNor.TestFixtures
{
    /// <summary>
    /// A project file, as XmlSerializer reads it: its targets, variants, platforms and the folders
    /// where simulator tools may be found.
    /// </summary>
    public class ProjectInfo
    {
        public string Name { get; set; }

        public TargetInfo[] Targets { get; set; }

        public VariantInfo[] Variants { get; set; }

        public string[] Platforms { get; set; }

        public string[] PossibleToolPaths { get; set; }
    }
}
