using System;
using System.IO;
using System.Linq;
using BelreNor;
using BelreNor.TestFixtures;
using Runner.Core;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;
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

            var bySegment = finder.FilterTests(project, suite, new FilterCriteria { FullyResolvedScope = @"demo\host\ab" });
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
            runner.TestExecutionCompleted  += (sender, args) => { completed++; args.Cancelled = true; };
            runner.SuiteExecutionCancelled += (sender, args) => cancelled = true;
            var suite     = new TestSuite { ProjectName = "Demo", Tests = new[] { new Test(), new Test() } };

            Assert.Null(runner.RunSuite(suite, new TestExecutionSettings()));
            Assert.Equal(1, completed);
            Assert.True(cancelled);
        }

        [Fact]
        public void PathGlobberExpandsAStarLevelAndDropsANegation()
        {
            var root = Folders("alpha", "beta", "gamma");
            try
            {
                var globber = new PathGlobber(new DirectoryWrap());

                var paths = globber.ResolvePaths(new[] { "*", "-beta" }, root);

                Assert.Equal(new[] { "", "alpha", "gamma" }, paths.Select(p => Path.GetRelativePath(root, p).TrimStart('.')).OrderBy(p => p));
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

                Assert.Throws<ArgumentException>(() => repo.SourcePath = Path.Combine(root, "missing"));
                repo.SourcePath   = root;
                repo.FindSourceFiles();
                Assert.Equal(new[] { Path.Combine(root, "src", "led.c") }, repo.SourceFileList);
                repo.TestFilePath = Path.Combine(root, "empty");
                Assert.Throws<FileNotFoundException>(() => repo.FindTestFiles());
            }
            finally { Directory.Delete(root, true); }
        }

        private static string Folders(params string[] names)
        {
            var root = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));
            foreach (var name in names)
                Directory.CreateDirectory(Path.Combine(root, name));
            return root;
        }
    }
}
