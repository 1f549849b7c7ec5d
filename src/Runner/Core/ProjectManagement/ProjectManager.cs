/*
 * Loads a project description from XML and expands it into a flat list of tests. Read deserializes
 * the file, checks that targets, variants and platforms are present, and resolves
 * $(ProjectFileRoot) in each target's test root against the project file's folder.
 * CreateMasterSuite then scans every target's test root for ghost (.exe) and native simulator
 * images, merges files sharing a path and base name into one test that runs on both, and collects
 * the distinct simulator runners in use. Each test also gets its expectations file, test-case
 * names and a namespace built from its folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelreNor.Parsers;
using BelreNor.TestFixtures;
using Runner.Core.PlatformRunners;
using Runner.Core.Suites;
using SystemInterface.IO;
using SystemInterface.XML.Serialization;

namespace Runner.Core.ProjectManagement
{
    public class ProjectManager : IProjectManager
    {
        private IFile _file;
        private IXmlSerializer _xmlSerializer;
        private IRunnerStore _runnerStore;
        private IFileDiscovery _fileDiscovery;
        public ProjectManager(IFile file, IXmlSerializer xmlSerializer, IRunnerStore runnerStore, IFileDiscovery fileDiscovery)
        {
            _file = file;
            _xmlSerializer = xmlSerializer;
            _runnerStore = runnerStore;
            _fileDiscovery = fileDiscovery;
        }
        /// <summary>
        /// The checks throw inside the try, so the catch still closes the stream before rethrowing;
        /// on success the stream is closed before returning.
        /// </summary>
        public BelreNor.TestFixtures.ProjectInfo Read(string file)
        {
            if (string.IsNullOrEmpty(file))
                throw new ArgumentException("file passed null.");
            if (!_file.Exists(file))
                throw new ArgumentException("File '" + file + "' does not exists.");
            BelreNor.TestFixtures.ProjectInfo projectInfo = null;
            IFileStream fileStream = null;
            try
            {
                fileStream = _file.Open(file, FileMode.Open);
                projectInfo = (BelreNor.TestFixtures.ProjectInfo)_xmlSerializer.Deserialize(fileStream);
                if (projectInfo.Targets == null || projectInfo.Targets.Length == 0)
                    throw new InvalidOperationException("No targets defined.");
                if (projectInfo.Variants == null || projectInfo.Variants.Length == 0)
                    throw new InvalidOperationException("No variants defined.");
                if (projectInfo.Platforms == null || projectInfo.Platforms.Length == 0)
                    throw new InvalidOperationException("No platforms defined.");
                // Test roots are resolved against the project file's folder, so they move with the
                // project file.
                foreach (TargetInfo target in projectInfo.Targets)
                    target.TestsRootPath = ResolveTags(target.TestsRootPath, Path.GetDirectoryName(file));
                fileStream.Close();
            }
            catch (Exception ex)
            {
                if (fileStream != null)
                    fileStream.Close();
                throw ex;
            }
            return projectInfo;
        }
        /// <summary>
        /// Only the first "$(ProjectFileRoot)" is removed. Example: "$(ProjectFileRoot)tests" with
        /// tag "C:\proj" becomes "C:\proj\tests", and so does "$(ProjectFileRoot)\tests".
        /// </summary>
        private string ResolveTags(string value, string tagValue)
        {
            const string ProjectFileRoot = "$(ProjectFileRoot)";
            int index = value.IndexOf(ProjectFileRoot);
            if (index > -1)
            {
                string s = value.Remove(index, ProjectFileRoot.Length);
                // Leading separators are trimmed because Path.Combine returns a rooted second path
                // on its own, which would drop the project folder.
                value = System.IO.Path.Combine(tagValue, s.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar));
            }
            return value;
        }
        /// <summary>
        /// Tests are added target by target: for each target its ghost-only tests first, then
        /// native-only, then paired ones.
        /// </summary>
        public TestSuite CreateMasterSuite(BelreNor.TestFixtures.ProjectInfo projectInfo)
        {
            if (projectInfo == null)
                throw new ArgumentException("projectInfo passed null.");
            if (projectInfo.Targets == null || projectInfo.Targets.Length == 0)
                throw new ArgumentException("Project '" + projectInfo.Name + "' contains no targets.");
            if (projectInfo.Variants == null || projectInfo.Variants.Length == 0)
                throw new ArgumentException("Project '" + projectInfo.Name + "' contains no variants.");
            if (projectInfo.Platforms == null || projectInfo.Platforms.Length == 0)
                throw new ArgumentException("Project '" + projectInfo.Name + "' contains no platforms.");
            TestSuite project = new TestSuite();
            project.ProjectName = projectInfo.Name;
            List<Test> tests = new List<Test>();
            foreach (TargetInfo target in projectInfo.Targets)
                CreateTestImages(projectInfo, target, tests);
            // All tests are scanned, so a runner shared by several targets appears once, in order
            // of first use.
            List<ISimulatorRunner> simulatorRunners = FindUniqueSimulatorRunnerInstances(tests);
            project.Tests = tests.ToArray();
            project.SimulationTools = simulatorRunners.ToArray();
            project.PossibleToolPaths = projectInfo.PossibleToolPaths;
            return project;
        }

        private static List<ISimulatorRunner> FindUniqueSimulatorRunnerInstances(List<Test> tests)
        {
            List<ISimulatorRunner> simulatorRunners = new List<ISimulatorRunner>();
            foreach (Test test in tests)
            {
                ISimulatorRunner simulatorRunner = test.SimulatorRunner;
                if (simulatorRunner != null && !simulatorRunners.Contains(simulatorRunner))
                    simulatorRunners.Add(simulatorRunner);
            }
            return simulatorRunners;
        }

        /// <summary>
        /// Pairs are found before the lists are pruned, so an image with both an .exe and a native
        /// file becomes one test with both runners, not two. Example: t1.exe and t1.elf in one
        /// folder of a PIC target give one test t1, while a lone t2.exe gives a ghost-only test.
        /// </summary>
        private void CreateTestImages(BelreNor.TestFixtures.ProjectInfo projectInfo, TargetInfo target, List<Test> tests)
        {
            IPlatformRunner ghostRunner = _runnerStore.GetGhostRunner();
            // Null when the target lacks CPU or make; then no native images are searched and only
            // ghost tests result.
            ISimulatorRunner simulatorRunner = GetSimulatorRunner(target);
            List<string> ghosts = FindGhostExecutables(target);
            List<string> natives = FindNativeExecutables(target, simulatorRunner);
            List<string> commonExes = FindCommonEntries(ghosts, natives);
            RemoveCommonEntriesFromGhostAndNatives(target, ghosts, natives, commonExes);
            CreateTestImagesForGhosts(projectInfo, tests, target, ghostRunner, ghosts);
            CreateTestImagesForNatives(projectInfo, tests, target, simulatorRunner, natives);
            CreateTestImagesForCommons(projectInfo, tests, target, ghostRunner, simulatorRunner, commonExes);
        }

        private void CreateTestImagesForCommons(BelreNor.TestFixtures.ProjectInfo projectInfo, List<Test> tests, TargetInfo target, IPlatformRunner ghostRunner, ISimulatorRunner simulatorRunner, List<string> commonExes)
        {
            foreach (string commonExe in commonExes)
                tests.Add(CreateTest(projectInfo.Name, target, ghostRunner, simulatorRunner, commonExe));
        }

        private void CreateTestImagesForNatives(BelreNor.TestFixtures.ProjectInfo projectInfo, List<Test> tests, TargetInfo target, ISimulatorRunner simulatorRunner, List<string> natives)
        {
            foreach (string native in natives)
                tests.Add(CreateTest(projectInfo.Name, target, null, simulatorRunner, native));
        }

        private void CreateTestImagesForGhosts(BelreNor.TestFixtures.ProjectInfo projectInfo, List<Test> tests, TargetInfo target, IPlatformRunner ghostRunner, List<string> ghosts)
        {
            foreach (string ghost in ghosts)
                tests.Add(CreateTest(projectInfo.Name, target, ghostRunner, null, ghost));
        }

        /// <summary>
        /// Common entries carry no extension, so each extension is added back to match the
        /// discovered names; a name found with another spelling or extension stays in its list.
        /// </summary>
        private void RemoveCommonEntriesFromGhostAndNatives(TargetInfo target, List<string> ghosts, List<string> natives, List<string> commonExes)
        {
            foreach (string common in commonExes)
            {
                ghosts.Remove(common + _runnerStore.GhostFileExtension);
                natives.Remove(common + _runnerStore.GetSimulatorFileExtension(target.CPU, target.CPUMake));
            }
        }
        /// <summary>
        /// Walks the shorter list and scans the longer one for each entry, comparing folder plus
        /// base name as exact strings. The results carry no extension.
        /// </summary>
        private static List<string> FindCommonEntries(List<string> ghosts, List<string> natives)
        {
            List<string> list = new List<string>();
            List<string> smaller = ghosts;
            List<string> larger = natives;
            if (smaller.Count > larger.Count)
            {
                List<string> temp = smaller;
                smaller = larger;
                larger = temp;
            }

            foreach (string exe in smaller)
            {
                string fullEntry = GetFullFilenameWithoutExtension(exe);
                bool found = false;
                foreach (string otherEntry in larger)
                    if (found = (GetFullFilenameWithoutExtension(otherEntry) == fullEntry))
                        break;
                if (found)
                    list.Add(fullEntry);
            }
            return list;
        }

        /// <summary>
        /// Example: "C:\t\a.exe" gives "C:\t\a"; a bare "a.exe" has an empty folder and gives "a".
        /// </summary>
        private static string GetFullFilenameWithoutExtension(string filename)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(filename), System.IO.Path.GetFileNameWithoutExtension(filename));
        }

        private List<String> FindGhostExecutables(TargetInfo target)
        {
            List<String> ghosts = new List<string>();
            ghosts.AddRange(_fileDiscovery.FindFiles(target.TestsRootPath, "*", _runnerStore.GhostFileExtension));
            return ghosts;
        }

        private List<String> FindNativeExecutables(TargetInfo target, ISimulatorRunner simulatorRunner)
        {
            List<String> natives = new List<string>();
            if (simulatorRunner != null)
            {
                string strFilePostfix = _runnerStore.GetSimulatorFileExtension(target.CPU, target.CPUMake);
                natives.AddRange(_fileDiscovery.FindFiles(target.TestsRootPath, "*", strFilePostfix));
            }
            return natives;
        }

        private ISimulatorRunner GetSimulatorRunner(TargetInfo target)
        {
            ISimulatorRunner simulatorRunner = null;
            if (!String.IsNullOrEmpty(target.CPU) && !String.IsNullOrEmpty(target.CPUMake))
                simulatorRunner = _runnerStore.GetSimulatorRunner(target.CPU, target.CPUMake);
            return simulatorRunner;
        }
        /// <summary>
        /// Common settings come first because CreateToolProperties reads the CPU and frequency
        /// already stored on the test, and expectations precede test cases, which are read from
        /// them.
        /// </summary>
        private Test CreateTest(string projectName, TargetInfo target, IPlatformRunner ghostRunner, ISimulatorRunner simulatorRunner, string testFileFullName)
        {
            testFileFullName = GetFullFilenameWithoutExtension(testFileFullName);
            Test test = new Test();
            Populate_Common_Settings(target, testFileFullName, test);
            Populate_Ghost_Executable_Settings(target, ghostRunner, testFileFullName, test);
            Populate_Native_Executable_Settings(target, simulatorRunner, testFileFullName, test);
            Populate_Expectations(testFileFullName, test);
            Populate_TestCases(testFileFullName, test);
            Deduce_Namespace(projectName, target, testFileFullName, test);
            return test;
        }

        private static void Populate_Common_Settings(TargetInfo target, string testFileFullName, Test test)
        {
            test.Target = target.Name;
            test.Variant = target.Variant;
            test.Platform = target.Platform;
            test.NativeCPU = target.CPU;
            test.NativeCPUFreq = target.Frequency;
            test.NativeCPUMake = target.CPUMake;
            test.TestFullName = testFileFullName;
            test.Name = System.IO.Path.GetFileNameWithoutExtension(testFileFullName);
        }

        private static void Deduce_Namespace(string projectName, TargetInfo target, string testFileFullName, Test test)
        {
            string relativeNameSpace = ExtractNamespaceFromFilePath(target, testFileFullName);
            test.RelativeNameSpace = relativeNameSpace;
            // Project name, target name and relative namespace are joined with
            // Test.NameSpaceSeperator, and separators at either end are trimmed, which covers an
            // empty relative part.
            test.NameSpace = (projectName + Test.NameSpaceSeperator + target.Name + Test.NameSpaceSeperator + relativeNameSpace).Trim(Test.NameSpaceSeperator);
        }

        /// <summary>
        /// One name per expectation, in the order FromStringArray returned them.
        /// </summary>
        private void Populate_TestCases(string testFileFullName, Test test)
        {
            List<String> testCases = new List<string>();
            foreach (TestCaseExpectation tce in test.Expectations)
                testCases.Add(tce.Name);
            test.TestCases = testCases.ToArray();
        }

        /// <summary>
        /// A missing expectations file is not an error; Expectations is simply left unset.
        /// </summary>
        private void Populate_Expectations(string testFileFullName, Test test)
        {
            string expectationsFilename = testFileFullName + ".expectations";
            if (_file.Exists(expectationsFilename))
            {
                string[] expectations = _file.ReadAllLines(expectationsFilename);
                test.Expectations = TestCaseExpectation.FromStringArray(expectations);
            }
        }

        /// <summary>
        /// Ghost-only tests pass a null runner and keep the native fields unset; for the rest, the
        /// options are built from the settings Populate_Common_Settings stored.
        /// </summary>
        private void Populate_Native_Executable_Settings(TargetInfo target, ISimulatorRunner simulatorRunner, string testFileFullName, Test test)
        {
            if (simulatorRunner != null)
            {
                test.SimulatorRunner = simulatorRunner;
                test.TestFileSimulatorFullName = testFileFullName + _runnerStore.GetSimulatorFileExtension(target.CPU, target.CPUMake);
                test.SimulatorTimeoutPeriod = target.SimulatorTimeoutPeriod;
                test.SimulatorOptions = simulatorRunner.CreateToolProperties(test);
            }
        }

        /// <summary>
        /// Native-only tests pass a null runner, so no ghost file or timeout is set.
        /// </summary>
        private void Populate_Ghost_Executable_Settings(TargetInfo target, IPlatformRunner ghostRunner, string testFileFullName, Test test)
        {
            if (ghostRunner != null)
            {
                test.GhostRunner = ghostRunner;
                test.TestFileGhostFullName = testFileFullName + _runnerStore.GhostFileExtension;
                test.GhostTimeoutPeriod = target.GhostTimeoutPeriod;
            }
        }

        /// <summary>
        /// Turns the test path below the root into namespace parts, ending with the file's base
        /// name. Example: root "C:\r" and file "C:\r\a\b\t" give "\a\b\t", then the parts a, b and
        /// t joined with Test.NameSpaceSeperator, with leading and trailing separators trimmed.
        /// </summary>
        private static string ExtractNamespaceFromFilePath(TargetInfo target, string fileName)
        {
            // Only the root path at the start is removed.
            string relativePath = fileName.StartsWith(target.TestsRootPath) ? fileName.Substring(target.TestsRootPath.Length) : fileName;
            relativePath = System.IO.Path.GetDirectoryName(relativePath);
            string fileNameAlone = System.IO.Path.GetFileNameWithoutExtension(fileName);
            // A test in a folder of its own name is not named twice. Example: root "C:\r" and file
            // "C:\r\a\t\t" give the parts a and t, not a, t and t.
            if (System.IO.Path.GetFileName(relativePath) == fileNameAlone)
                relativePath = relativePath.Substring(0, relativePath.Length - fileNameAlone.Length);
            relativePath = System.IO.Path.Combine(relativePath, fileNameAlone);
            relativePath = relativePath.Replace(System.IO.Path.DirectorySeparatorChar, Test.NameSpaceSeperator).Trim(Test.NameSpaceSeperator);
            return relativePath;
        }
    }
}
