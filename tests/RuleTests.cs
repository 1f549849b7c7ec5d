/*
 * Tests the core rules one at a time, without starting the program: file and scope filtering,
 * suite cancellation, project structure building, expectations without a message, lookups of cases
 * by tag and by name, and path and source discovery. Most tests build TestSuite, Test or
 * TestReport objects directly and check a single result. One test runs a scripted executable from
 * a Workspace, and two build real folder trees through Folders, which each caller deletes in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using BelreNor;
using BelreNor.Parsers;
using BelreNor.TestFixtures;
using Runner.Core;
using Runner.Core.PlatformRunners;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;
using SystemWrapper.Diagnostics;
using SystemWrapper.IO;
using Xunit;

namespace Runner.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData(@"demo\pic*", @"Pic\test_ba")]
        [InlineData(@"*test_b", @"Host\sub\test_b")]
        [InlineData(@"*sub*", @"Host\sub\test_b")]
        [InlineData(@"demo*sub*test_b", @"Host\sub\test_b")]
        [InlineData(@"*host*sub*", @"Host\sub\test_b")]
        [InlineData(@"*sub*host*", "")]
        public void AFileGlobMatchesItsSegmentsInOrder(string glob, string found)
        {
            var files = new[] { @"root\Demo\Host\test_a", @"root\Demo\Host\sub\test_b", @"root\Demo\Pic\test_ba" };

            // Results are shown relative to root\Demo. The glob matches regardless of case and its
            // segments must occur in path order, so '*sub*host*' finds nothing, and '*test_b'
            // matches test_b but not test_ba.
            var resolved = new FileGlobber().ResolveFiles(files, glob, "root", true);

            Assert.Equal(found, string.Join(" ", resolved.Select(f => f.Substring(@"root\Demo\".Length))));
        }

        [Fact]
        public void AFullyResolvedScopeMatchesWholeSegmentsOrACaseName()
        {
            var project = new ProjectInfo { Name = "Demo" };
            var suite   = new TestSuite
            {
                Tests = new[]
                {
                    new Test { Name = "test_x", NameSpace = @"Demo\Host\ab\test_x" },
                    new Test { Name = "test_y", NameSpace = @"Demo\Host\abc\test_y", TestCases = new[] { "case_one" } }
                }
            };
            var finder  = new TestFinder(new FileWrap(), new FileGlobber());

            // The lowercase scope demo\host\ab picks test_x in folder ab but not test_y in abc, so
            // the scope is matched by whole segments and regardless of case.
            var bySegment = finder.FilterTests(project, suite, new FilterCriteria { FullyResolvedScope = @"demo\host\ab" });
            // A scope that ends in a case name selects the test that lists that case.
            var byCase    = finder.FilterTests(project, suite, new FilterCriteria { FullyResolvedScope = @"Demo\Host\abc\test_y\case_one" });

            Assert.Equal("test_x", bySegment.Tests.Single().Name);
            Assert.Equal("test_y", byCase.Tests.Single().Name);
        }

        [Fact]
        public void AHandlerThatCancelsStopsTheSuite()
        {
            var runner    = new TestSuiteRunner(new TestRunner(new UnityTestOutputParser()));
            var completed = 0;
            var cancelled = false;
            // The handler cancels after the first test, so the second test never completes;
            // RunSuite then returns null and raises SuiteExecutionCancelled.
            runner.TestExecutionCompleted  += (sender, args) => { completed++; args.Cancelled = true; };
            runner.SuiteExecutionCancelled += (sender, args) => cancelled = true;
            var suite     = new TestSuite { ProjectName = "Demo", Tests = new[] { new Test(), new Test() } };

            Assert.Null(runner.RunSuite(suite, new TestExecutionSettings()));
            Assert.Equal(1, completed);
            Assert.True(cancelled);
        }

        [Fact]
        public void AStructureTakesARepeatedTestOnceAndAnEmptySuiteIsItsProject()
        {
            var generator = new Runner.Core.ProjectManagement.ProjectStructureGenerator();
            var withCases = new Test { TestFullName = "test_x", NameSpace = @"Demo\Host\test_x", TestCases = new[] { "case_one" } };
            var noCases   = new Test { TestFullName = "test_y", NameSpace = @"Demo\Host\test_y" };

            // Each test is given twice, but the structure holds each one only once, in first-seen
            // order, below the single node between the project and the tests.
            var project   = generator.Create(new TestSuite { Tests = new[] { withCases, noCases, withCases, noCases } });
            // A suite with no tests still yields a node named after ProjectName, of type Project.
            var empty     = generator.Create(new TestSuite { ProjectName = "Demo", Tests = new Test[0] });

            Assert.Equal(new[] { "test_x", "test_y" }, project.Children.Single().Children.Select(c => c.Name));
            Assert.Equal("case_one", project.Children.Single().Children[0].Children.Single().Name);
            Assert.Equal("Demo " + Runner.Core.ProjectManagement.ProjectStructureType.Project, empty.Name + " " + empty.Type);
        }

        [Fact]
        public void AnExpectedFailureWithNoMessageTakesAnyMessage()
        {
            using (var workspace = new Workspace())
            {
                // Workspace.Failing fails test_rounds with a message, while the expectation below
                // names only the FAIL result.
                workspace.Test("tests/test_e.exe", Workspace.Failing);
                var test   = new Test
                {
                    GhostRunner           = new GhostPlatformRunner(new ProcessWrap()),
                    TestFileGhostFullName = Path.Combine(workspace.Root, "tests", "test_e.exe"),
                    GhostTimeoutPeriod    = 5000,
                    Expectations          = new[] { new TestCaseExpectation { Name = "test_rounds", ExpectedResult = TestCaseResult.FAIL } }
                };

                // RunOnGhost makes RunTest run TestFileGhostFullName through the
                // GhostPlatformRunner.
                var report = new TestRunner(new UnityTestOutputParser()).RunTest(test, new TestExecutionSettings { RunOnGhost = true });

                // An expected FAIL with no message accepts any message, so no failed cases remain
                // and the single report passes; a null tag asks for cases under every tag.
                Assert.Empty(report.GetCases(TestCaseStatus.Failed, null));
                Assert.True(report.IndividualReports.Single().TestPassed);
            }
        }

        [Fact]
        public void CasesAreTakenByTagWhateverItsCase()
        {
            var ghost     = new TestReport("a.exe", new[] { new TestCaseReport("a.c", 5, "t", TestCaseStatus.Failed, "no") }, null, false) { Tag = "Ghost" };
            var composite = new CompositeTestReport { IndividualReports = new[] { ghost } };

            // A null tag takes every report, a tag that differs only in case still matches, and
            // any other tag matches nothing.
            Assert.Single(composite.GetCases(TestCaseStatus.Failed, null));
            Assert.Single(composite.GetCases(TestCaseStatus.Failed, "GHOST"));
            Assert.Empty(composite.GetCases(TestCaseStatus.Failed, "simulator"));
        }

        [Fact]
        public void ATimedOutEntryStandsOnlyForACaseThatNoEntryNames()
        {
            var report = new TestReport("a.exe")
            {
                TestCaseReports = new[]
                {
                    new TestCaseReport("a.c", 3, "t1", TestCaseStatus.Passed, null),
                    new TestCaseReport("a.c", 3, "t1", TestCaseStatus.Timedout, "Timedout after 't1'"),
                    new TestCaseReport("a.c", 9, "t3", TestCaseStatus.Passed, null)
                }
            };

            // t2 is named by no entry, so the timed-out entry answers for it; t3 has its own
            // entry, which wins.
            Assert.Equal(TestCaseStatus.Timedout, report.FindTestCaseReport("t2").Status);
            Assert.Equal(TestCaseStatus.Passed, report.FindTestCaseReport("t3").Status);
        }

        [Fact]
        public void PathGlobberExpandsAStarLevelAndDropsANegation()
        {
            var root = Folders("alpha", "beta", "gamma");
            try
            {
                var globber = new PathGlobber(new DirectoryWrap());

                // '*' expands to each folder one level below root and keeps root itself, while
                // '-beta' removes that folder.
                var paths = globber.ResolvePaths(new[] { "*", "-beta" }, root);

                // GetRelativePath gives "." for root itself, and trimming the dot turns it into
                // "", which sorts first.
                Assert.Equal(new[] { "", "alpha", "gamma" }, paths.Select(p => Path.GetRelativePath(root, p).TrimStart('.')).OrderBy(p => p));
                // A name counts as a glob if it holds '*' or starts with '-'.
                Assert.True(globber.ContainsGlob("al*"));
                Assert.True(globber.ContainsGlob("-alpha"));
                Assert.False(globber.ContainsGlob("alpha"));
            }
            finally { Directory.Delete(root, true); }
        }

        [Fact]
        public void PathRepoFindsTheCFilesBelowAFolderThatExists()
        {
            var root = Folders("src", "empty");
            try
            {
                File.WriteAllText(Path.Combine(root, "src", "led.c"), "");
                var repo = new PathRepo(new DirectoryWrap());

                // Setting SourcePath to a folder that does not exist throws ArgumentException.
                Assert.Throws<ArgumentException>(() => repo.SourcePath = Path.Combine(root, "missing"));
                repo.SourcePath   = root;
                repo.FindSourceFiles();
                // FindSourceFiles collects .c files from subfolders of SourcePath as well.
                Assert.Equal(new[] { Path.Combine(root, "src", "led.c") }, repo.SourceFileList);
                repo.TestFilePath = Path.Combine(root, "empty");
                // A test folder with no files makes FindTestFiles throw FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => repo.FindTestFiles());
            }
            finally { Directory.Delete(root, true); }
        }

        private static string Folders(params string[] names)
        {
            // A GUID in "N" format gives each call its own folder name, with no dashes.
            var root = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));
            foreach (var name in names)
                Directory.CreateDirectory(Path.Combine(root, name));
            return root;
        }
    }
}
