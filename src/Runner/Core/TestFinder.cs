/*
 * Narrows a TestSuite to the tests chosen by a FilterCriteria and returns them in a new suite.
 * FilterTests takes one of three paths. A glob path resolves tests by namespace through the
 * injected IFileGlobber. A fully resolved scope path matches each namespace segment by segment.
 * The default path filters by target, variant, platform, test and namespace lists. The last two
 * paths also drop tests whose executables, read through the injected IFile, are not newer than
 * DeltaRun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Ninject;
using BelreNor.TestFixtures;
using SystemInterface.IO;
using BelreNor;
using Runner.Core.PlatformRunners;
using Runner.Core.Suites;

namespace Runner.Core
{
	public class TestFinder : ITestFinder
	{
		#region Members

		SystemInterface.IO.IFile _file;
		IFileGlobber _globber;
		
		#endregion

		#region Constructors

		public TestFinder(SystemInterface.IO.IFile file, IFileGlobber globber)
		{
			_file = file;
			_globber = globber;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Any null argument throws ArgumentException. The input suite is only read. The result
		/// keeps the project name and the original PossibleToolPaths.
		/// </summary>
		public TestSuite FilterTests(ProjectInfo project, TestSuite suite, FilterCriteria criteria)
		{
		    if (project == null)
                throw new ArgumentException("project passed null.");
		    if (suite == null)
                throw new ArgumentException("suite passed null.");
            if (criteria == null)
                throw new ArgumentException("criteria passed null.");

			List<Test> testsFound;

			if(criteria.HasValidGlob)
			{
				if(criteria.HasAnyValidScope)
				{
					// The nested criteria carry no Glob, so the recursive call takes the scope
					// path. Its DeltaRun stays at DateTime.MinValue, which turns the delta filter
					// off.
					suite = FilterTests(project, suite, new FilterCriteria()
					{
						TargetName = criteria.TargetName,
						VariantName = criteria.VariantName,
						PlatformName = criteria.PlatformName
					});
				}
				testsFound = filter_tests_as_per_glob(suite, criteria);
			}
			else
			{
				if (criteria.HasValidFullyResolvedScope)
				{
					var filter_string = create_filter_string_for_fully_resolved_scope(criteria);
					testsFound = filter_each_test_as_per_filter(project, suite, filter_string, true);
				}
				else
					testsFound = filter_tests_as_per_tvp_scope(project, suite, criteria);

				testsFound = filter_tests_as_per_delta_filter(testsFound, criteria.DeltaRun);
			}

			var filteredSuite = new TestSuite()
			{
				ProjectName = project.Name
			};

			// Null simulator runners are skipped. A runner shared by several tests is added once
			// for each of them.
			var tools = GetSimulationToolsOfFilteredTests(testsFound);

			filteredSuite.SimulationTools = tools.ToArray();
			filteredSuite.Tests = testsFound.ToArray();
			filteredSuite.PossibleToolPaths = suite.PossibleToolPaths;

			return filteredSuite;
		}

		/// <summary>
		/// Adds a "root" prefix to each namespace before globbing and strips it from every resolved
		/// entry. For example, NameSpace "\P\T\A" is passed as "root\P\T\A", and the result
		/// "root\P\T\A" maps back to "\P\T\A". For each entry, only the first test with an equal,
		/// case-sensitive namespace is added.
		/// </summary>
		private List<Test> filter_tests_as_per_glob(TestSuite suite, FilterCriteria criteria)
		{
			List<string> namespaces_of_expected_tests = new List<string>();

			foreach (var test in suite.Tests)
				namespaces_of_expected_tests.Add("root" + test.NameSpace);

			var files_found_from_globbing = _globber.ResolveFiles(namespaces_of_expected_tests.ToArray(), criteria.Glob, "root", true);

			List<Test> tests_found_from_globbing = new List<Test>();

			foreach(var file in files_found_from_globbing)
			{
				string normalized_namespace = file.Substring("root".Length);
				foreach(var test in suite.Tests)
				{
					if(test.NameSpace == normalized_namespace)
					{
						tests_found_from_globbing.Add(test);
						break;
					}
				}
			}

			return tests_found_from_globbing;
		}
		
		/// <summary>
		/// Each field is lowercased and split on ';' and space, so "Arm;x86 sim" gives "arm", "x86"
		/// and "sim". A test must match every non-empty list, by exact lowercased equality for
		/// target, variant, platform and name. When every list is empty, all tests are copied into
		/// a new list.
		/// </summary>
		private static List<Test> filter_tests_as_per_tvp_scope(ProjectInfo project, TestSuite suite, FilterCriteria criteria)
		{
			List<string> targetsToFilter = new List<string>();
			List<string> variantsToFilter = new List<string>();
			List<string> platformsToFilter = new List<string>();
			List<string> testsToFilter = new List<string>();
			List<string> relativeNameSpacesToFilter = new List<string>();
			
			if (!string.IsNullOrEmpty(criteria.TargetName))
			{
				targetsToFilter.AddRange(criteria.TargetName.ToLower().Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}

			if (!string.IsNullOrEmpty(criteria.VariantName))
			{
				variantsToFilter.AddRange(criteria.VariantName.ToLower().Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}

			if (!string.IsNullOrEmpty(criteria.PlatformName))
			{
				platformsToFilter.AddRange(criteria.PlatformName.ToLower().Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}

			if (!string.IsNullOrEmpty(criteria.TestName))
			{
				testsToFilter.AddRange(criteria.TestName.ToLower().Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
			}

			if (!string.IsNullOrEmpty(criteria.RelativeNamespace))
			{
				// to remove the loose leading and trailing slashes
				relativeNameSpacesToFilter
					.AddRange(criteria.RelativeNamespace.ToLower()
						.Split(new[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(n =>
							{
								// The separator added back at the end makes the prefix check below
								// work on whole segments: "a\b" keeps "a\b\c" but not "a\bc".
								n = n.Trim(Test.NameSpaceSeperator);
								return n + Test.NameSpaceSeperator.ToString();
							}));
			}

			bool filterOnTargets    = (targetsToFilter.Count > 0);
			bool filterOnVariants   = (variantsToFilter.Count > 0);
			bool filterOnPlatforms  = (platformsToFilter.Count > 0);
			bool filterOnTests      = (testsToFilter.Count > 0);
			bool filterOnNamespaces = (relativeNameSpacesToFilter.Count > 0);

			List<Test> testsFound;

			if (!filterOnTargets && !filterOnVariants && !filterOnPlatforms && !filterOnTests && !filterOnNamespaces)
				testsFound = new List<Test>(suite.Tests);
			else
			{
				var tests = new List<Test>();

				foreach (var test in suite.Tests)
				{
					if (filterOnTargets && !targetsToFilter.Contains(test.Target.ToLower()))
					{
						continue;
					}

					if (filterOnVariants && !variantsToFilter.Contains(test.Variant.ToLower()))
					{
						continue;
					}

					if (filterOnPlatforms && !platformsToFilter.Contains(test.Platform.ToLower()))
					{
						continue;
					}

					if (filterOnTests && !testsToFilter.Contains(test.Name.ToLower()))
					{
						continue;
					}

					if (filterOnNamespaces)
					{
						bool filterMatched = false;

						foreach (var normalizedNamespace in relativeNameSpacesToFilter)
							if (test.RelativeNameSpace.ToLower().StartsWith(normalizedNamespace))
							{
								filterMatched = true;
								break;
							}

						if (!filterMatched)
						{
							continue;
						}
					}

					tests.Add(test);
				}

				testsFound = tests;
			}

			return testsFound;
		}

		private static List<Test> filter_tests(ProjectInfo project, TestSuite suite, FilterCriteria criteria)
		{
			var filterString = create_filter_string_for_non_resolved_scopes(project, criteria);

			return filter_each_test_as_per_filter(project, suite, filterString, false);
		}

		/// <summary>
		/// A DateTime.MinValue timestamp returns the input list itself. Otherwise a new list holds
		/// only the tests with an executable written strictly after the timestamp.
		/// </summary>
		private List<Test> filter_tests_as_per_delta_filter(List<Test> testsToFilter, DateTime last_run_timestamp)
		{
			var filteredTests = new List<Test>();
			
			if (last_run_timestamp == DateTime.MinValue)
				return testsToFilter;

			foreach (var test in testsToFilter)
				if (AnyTestExecutableIsNewerThanReport(test, last_run_timestamp))
					filteredTests.Add(test);

			return filteredTests;
		}

		private bool AnyTestExecutableIsNewerThanReport(Test test, DateTime reportTimestamp)
		{
			var ghostFileTimeStamp = GetTestExecutableTimestamp(test.TestFileGhostFullName);
			var simulatorFileTimeStamp = GetTestExecutableTimestamp(test.TestFileSimulatorFullName);

			return (ghostFileTimeStamp > reportTimestamp || simulatorFileTimeStamp > reportTimestamp);
		}

		/// <summary>
		/// A null or empty path yields DateTime.MinValue, so a missing ghost or simulator path
		/// never makes a test count as newer.
		/// </summary>
		private DateTime GetTestExecutableTimestamp(string executable)
		{
			if (!string.IsNullOrEmpty(executable))
				return _file.GetLastWriteTime(executable).DateTimeInstance;
			return DateTime.MinValue;
		}

		private static List<ISimulatorRunner> GetSimulationToolsOfFilteredTests(List<Test> testsFound)
		{
			var tools = new List<ISimulatorRunner>();

			foreach (var test in testsFound)
				if (test.SimulatorRunner != null)
					tools.Add(test.SimulatorRunner);

			return tools;
		}

		private static List<Test> filter_each_test_as_per_filter(ProjectInfo project, TestSuite suite, string filter, bool fullyResolvedScopeProvided)
		{
			var testsFound = new List<Test>();

			foreach (var test in suite.Tests)
			{
				var filter_string = filter;
				if (!fullyResolvedScopeProvided)
				{
					filter_string = filter_string.Replace("$(target)", test.Target);

					// The placeholders are filled for each test. For project "P", target "T" and
					// NameSpace "P\T\x\y\Run", start is the length of "P\T\", which is 4, and
					// until is 7, giving the relative namespace "x\y". For "P\T\Run", until falls
					// below start and the relative part is empty. Doubled separators are then
					// collapsed and the filter is lowercased.
					int start = (project.Name + Test.NameSpaceSeperator.ToString() + test.Target + Test.NameSpaceSeperator.ToString()).Length;
					int until = test.NameSpace.LastIndexOf(Test.NameSpaceSeperator);
					
					if (until < start)
						until = start;

					string relativeNamespace = test.NameSpace.Substring(start, until - start); //strip the testname at the end

					filter_string = filter_string.Replace("$(relativeNamespace)", relativeNamespace).Replace(
						Test.NameSpaceSeperator.ToString() + Test.NameSpaceSeperator.ToString(),
						Test.NameSpaceSeperator.ToString()).ToLower();
				}

				string testNamespace = test.NameSpace.ToLower();

				// A test that fails on its namespace is still kept if its namespace joined with
				// any one of its test cases matches.
				if (is_this_a_match(filter_string, testNamespace, fullyResolvedScopeProvided))
					testsFound.Add(test);
				else
				{
					if (test.TestCases != null)
					{
						foreach (string testcase in test.TestCases)
						{
							string testcaseWithNamespace = testNamespace + Test.NameSpaceSeperator.ToString() + testcase.ToLower();

							if (is_this_a_match(filter_string, testcaseWithNamespace, fullyResolvedScopeProvided))
							{
								testsFound.Add(test);
								break;
							}
						}
					}
				}
			}
			return testsFound;
		}

		/// <summary>
		/// For a fully resolved scope, both strings are split on the separator, dropping empty
		/// parts. Each filter segment must equal the namespace segment at the same position, so
		/// "p\t\a" matches "p\t\a\b" but not "p\t\ab". A filter longer than the namespace fails.
		/// Otherwise the check is a plain prefix test.
		/// </summary>
		private static bool is_this_a_match(string filter_string, string test_namespace, bool fully_resolve_scope_provided)
		{ 
			if (fully_resolve_scope_provided)
			{
				string[] filter = filter_string.Split(new[] { Test.NameSpaceSeperator }, StringSplitOptions.RemoveEmptyEntries);
				string[] test = test_namespace.Split(new[] { Test.NameSpaceSeperator }, StringSplitOptions.RemoveEmptyEntries);

				if (filter.Length > test.Length)
					return false;

				for (int i = 0; i < filter.Length; i++)
					if (filter[i] != test[i])
						return false;

				return true;
			}
			else
				return test_namespace.StartsWith(filter_string);
		}

		/// <summary>
		/// Joins project, target, relative namespace and test name with the separator, leaving
		/// $(target) or $(relativeNamespace) where a field is empty. For example, project "P",
		/// RelativeNamespace "x" and TestName "Run" give "P\$(target)\x\Run".
		/// </summary>
		private static string create_filter_string_for_non_resolved_scopes(ProjectInfo project, FilterCriteria criteria)
		{
			var filter = project.Name + Test.NameSpaceSeperator.ToString();

			if (!string.IsNullOrEmpty(criteria.TargetName))
				filter += criteria.TargetName + Test.NameSpaceSeperator.ToString();
			else
				filter += "$(target)" + Test.NameSpaceSeperator.ToString();

			if (!string.IsNullOrEmpty(criteria.RelativeNamespace))
				filter += criteria.RelativeNamespace + Test.NameSpaceSeperator.ToString();
			else
				filter += "$(relativeNamespace)" + Test.NameSpaceSeperator.ToString();

			if (!string.IsNullOrEmpty(criteria.TestName))
				filter += criteria.TestName;

			return filter;
		}

		/// <summary>
		/// Lowercased to compare with the lowercased namespaces in is_this_a_match.
		/// </summary>
		private static string create_filter_string_for_fully_resolved_scope(FilterCriteria criteria)
		{
			return criteria.FullyResolvedScope.ToLower();
		}

		#endregion
	}
}
