/*
 * Holds plain data about a project and its variants, with value-style equality. Two ProjectInfo
 * objects are equal when their names match and their Variants arrays have the same length, with
 * entries equal pairwise in the same order. Each entry is compared through VariantInfo.Equals
 * across all seven of its properties. A separate VariantInfo of the same shape in another
 * namespace has no Equals override.
 */
namespace Runner.Core.ProjectManagement
{
    public class ProjectInfo
    {
        public string Name { get; set; }

        public VariantInfo[] Variants { get; set; }

        public string[] PossibleToolPaths { get; set; }

        public string[] Platforms { get; set; }

        /// <summary>
        /// Name and Variants start empty rather than null, so Equals can read Variants.Length on a
        /// freshly built object.
        /// </summary>
        public ProjectInfo()
        {
            Name = string.Empty;
            Variants = new VariantInfo[] { };
            PossibleToolPaths = new string[] { };
        }

        public override bool Equals(object obj)
        {
            ProjectInfo pinfo = obj as ProjectInfo;
            if (pinfo == null)
                return false;
            // PossibleToolPaths and Platforms play no part in equality. Variant order matters, so
            // variants [a, b] and [b, a] make the projects unequal.
            if (Name == pinfo.Name)
            {
                if (Variants.Length == pinfo.Variants.Length)
                {
                    for (int i = 0; i < Variants.Length; i++)
                    {
                        if (!Variants[i].Equals(pinfo.Variants[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
    }

    public class VariantInfo
    {
        public string Name { get; set; }

        public string TestsRootPath { get; set; }

        public string CPU { get; set; }

        public string CPUMake { get; set; }

        public int Frequency { get; set; }

        public int GhostTimeoutPeriod { get; set; }

        public int SimulatorTimeoutPeriod { get; set; }

        public override bool Equals(object obj)
        {
            VariantInfo vinfo = obj as VariantInfo;
            if (vinfo == null)
                return false;

            if ((this.Name == vinfo.Name) && (this.CPU == vinfo.CPU) && (this.CPUMake == vinfo.CPUMake) &&
                (this.TestsRootPath == vinfo.TestsRootPath) && (this.GhostTimeoutPeriod == vinfo.GhostTimeoutPeriod) &&
                (this.Frequency == vinfo.Frequency) && (this.SimulatorTimeoutPeriod == vinfo.SimulatorTimeoutPeriod))
                return true;

            return false;
        }
    }
}
namespace BelreNor.TestFixtures
{
    /// <summary>
    /// With no Equals override, two instances compare equal only when they are the same object,
    /// even if every property matches.
    /// </summary>
    public class VariantInfo
    {
        public string Name { get; set; }
        
        public string TestsRootPath { get; set; }

        public string CPU { get; set; }

        public string CPUMake { get; set; }

        public int Frequency { get; set; }

        public int GhostTimeoutPeriod { get; set; }

        public int SimulatorTimeoutPeriod { get; set; }
    }
}
