/*
 * Builds a test-results XML document, as an array of text lines, from a test suite and the report
 * of its run. GenerateReport asks the injected generator for the suite's project tree. It writes a
 * header that opens test-results, an Assembly test-suite and its results element, then walks the
 * tree recursively, and finally closes those three elements. Each tree node becomes a test-suite
 * element whose time and status are combined from every composite report at or below the node's
 * namespace label; a Test node also emits one test-case element per child for the ghost and
 * simulator runs, prefixed [g] and [s]. Indentation is passed along as a string of spaces that
 * grows by two for each nested element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BelreNor.Parsers;
using Runner.Core.ProjectManagement;
using Runner.Core.Suites;
using Runner.Core.TestOutputParsers;


namespace Runner.Core
{
    /// <summary>
    /// Holds no state besides the structure generator, so one instance can format any number of
    /// suites; every helper is static and receives the growing line list and indentation
    /// explicitly.
    /// </summary>
    public class SuiteReportToXMLFormatter : ISuiteReportToXMLFormatter
    {
        #region Ctor 
        public SuiteReportToXMLFormatter(IProjectStructureGenerator generator)
        {
            _generator = generator;
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// A null argument raises ArgumentException rather than ArgumentNullException, before
        /// anything is generated. The returned lines carry no line terminators;
        /// XMLReportFileGenerator writes them one per line.
        /// </summary>
        public string[] GenerateReport(TestSuite suite, TestSuiteReport suiteReport)
        {
            if (suite == null)
                throw new ArgumentException("suite passed null.");
            if (suiteReport == null)
                throw new ArgumentException("suiteReport passed null.");
                        
            List<string> xmlReport = new List<string>();

            // The tree's root is used twice: once by the header for the Assembly element, and
            // again as the first node of the recursive walk, where it becomes a nested Namespace
            // or TestFixture element.
            ProjectStructure projectStructure = _generator.Create(suite);

            CreateXMLReportHeader(suiteReport, xmlReport, projectStructure);
            
            xmlReport.AddRange(CreateXMLReport(projectStructure, suiteReport));
    
            // These closings match, in reverse order, the test-results, Assembly test-suite and
            // results elements opened by CreateXMLReportHeader, at the same indentation.
            xmlReport.Add("    </results>");
            xmlReport.Add("  </test-suite>");            
            xmlReport.Add("</test-results>");
            return xmlReport.ToArray();
        }
        #endregion

        #region Xml Report XSLT
        
        private static List<string> CreateXMLReport(ProjectStructure projectStructure, TestSuiteReport suiteReport)
        {
            // Six spaces place the first node one level inside the header's results element, which
            // sits at four spaces.
            return CreateXMLReportRecursively(projectStructure, suiteReport, "      ", string.Empty);
        }

        /// <summary>
        /// Emits the node's opening tags, then either recurses into every child or, for a Test
        /// node, writes its test cases, and finally closes the node. The label is extended before
        /// the node is converted, so the node's own name is part of the scope used for its time and
        /// status.
        /// </summary>
        private static List<string> CreateXMLReportRecursively(ProjectStructure projectStructure, TestSuiteReport suiteReport, string tab,
                                                        string namespaceLabel)
        {
            List<string> xmlReports = new List<string>();

            namespaceLabel = UpdateNamespaceLabel(projectStructure, namespaceLabel);            
            // ConvertNodeToXML returns the indentation raised by four spaces. Example: a node at
            // six spaces gets its test-suite line at six and its results line at eight, and its
            // children start at ten.
            tab = ConvertNodeToXML(projectStructure, suiteReport, tab, namespaceLabel, xmlReports);

            // The children of a Test node are test cases, not further structure nodes, so they are
            // written as test-case elements instead of being recursed into.
            if (projectStructure.Type != ProjectStructureType.Test) //recursion
            {
                foreach (ProjectStructure child in projectStructure.Children)
                {
                    xmlReports.AddRange(CreateXMLReportRecursively(child, suiteReport, tab, namespaceLabel));
                }
            }
            else //create a test case report
            {
                CreateReportForTestNode(projectStructure, suiteReport, tab, namespaceLabel, xmlReports);
            }
            // Takes the ten-space child indentation from the example back to eight for the results
            // closing tag and to six for the test-suite closing tag, matching the opening lines.
            tab = CloseTagsAndAdjustTab(tab, xmlReports);
            return xmlReports;
        }
        /// <summary>
        /// creates the node to represent a test case
        /// </summary>
        /// <param name="projectStructure"></param>
        /// <param name="suiteReport"></param>
        /// <param name="tab"></param>
        /// <param name="namespaceLabel"></param>
        /// <param name="xmlReports"></param>
        private static void CreateReportForTestNode(ProjectStructure projectStructure, TestSuiteReport suiteReport, string tab, string namespaceLabel, List<string> xmlReports)
        {
            // The composite report is found by an exact match of its namespace with the full
            // label, unlike the status lookup, which also accepts deeper namespaces.
            CompositeTestReport composite = FindTestReport(suiteReport, namespaceLabel);
            TestReport ghost_report = composite.GetReport("ghost");
            TestReport simulator_report = composite.GetReport("simulator");
            TimeSpan timeSpent = composite.TimeConsumed;
            // Every test case of this node gets the same averaged time. TotalCases counts the
            // cases of both the ghost and the simulator report, so 12 seconds over 3 ghost and 3
            // simulator cases gives 2 seconds each.
            double timeTakenByEachTestCase = timeSpent.TotalSeconds / composite.TotalCases;
            // Ghost cases are written before simulator cases; a platform that did not run has no
            // tagged report, and GetReport returns null for it, so it contributes no elements.
            xmlReports.AddRange(ConvertEachTestCaseNodeToXML(projectStructure, ghost_report, tab, namespaceLabel, timeTakenByEachTestCase, "[g] "));
            xmlReports.AddRange(ConvertEachTestCaseNodeToXML(projectStructure, simulator_report, tab, namespaceLabel, timeTakenByEachTestCase, "[s] "));
        }

        /// <summary>
        /// Updates the namespace/project label
        /// </summary>
        /// <param name="projectStructure"></param>
        /// <param name="namespaceLabel"></param>
        private static string UpdateNamespaceLabel(ProjectStructure projectStructure, string namespaceLabel)
        {
            // The root starts the label and each deeper node appends its name after
            // Test.NameSpaceSeperator. Example: a root named Core with a child Io gives Core, then
            // Core, the separator and Io.
            if (namespaceLabel != string.Empty)
                namespaceLabel = namespaceLabel + Test.NameSpaceSeperator + projectStructure.Name;
            else
                namespaceLabel = projectStructure.Name;
            return namespaceLabel;
        }

        /// <summary>
        /// closes tags,adjusts tab and returns new tab
        /// </summary>
        /// <param name="tab"></param>
        /// <param name="xmlReports"></param>
        /// <returns></returns>
        private static string CloseTagsAndAdjustTab(string tab, List<string> xmlReports)
        {
            // Needs at least four spaces; each Substring removes one two-space level.
            tab = tab.Substring(0, tab.Length - 2);
            xmlReports.Add(tab + "</results>");
            tab = tab.Substring(0, tab.Length - 2);
            xmlReports.Add(tab + "</test-suite>");
            return tab;
        }

        /// <summary>
        /// creates xml test case nodes
        /// </summary>
        /// <param name="projectStructure"></param>
        /// <param name="test_report"></param>
        /// <param name="tab"></param>
        /// <param name="namespaceLabel"></param>
        /// <param name="timeTakenByEachTestCase"></param>
        /// <param name="label"></param>
        /// <returns></returns>
        private static List<string> ConvertEachTestCaseNodeToXML(ProjectStructure projectStructure, TestReport test_report,
                                                                  string tab, string namespaceLabel,
                                                                  double timeTakenByEachTestCase, string label)
        {
            List<string> xmlReports = new List<string>(); 
            if (test_report != null)
            {
                // One test-case element per child of the Test node, matched to a case report by
                // the child's name; a child that has no case report in this run produces no
                // element.
                foreach (ProjectStructure child in projectStructure.Children)
                {
                    TestCaseReport caseReport = test_report.FindTestCaseReport(child.Name);                    
                    // The time goes in with a decimal point whatever the current culture, as the
                    // en-US culture in the header says.
                    string nodeLabel = tab + string.Format(CultureInfo.InvariantCulture, "<test-case time=\"{0}\" ", timeTakenByEachTestCase);
                    // The separator is turned into dots and the platform label goes after the
                    // namespace. Example: namespace Core+separator+Io, label "[g] " and child
                    // Reads give Core.Io.[g] Reads.
                    string testCaseName = (namespaceLabel + "." + label + child.Name).Replace(Test.NameSpaceSeperator, '.');
                    nodeLabel = nodeLabel + "name=\"" + testCaseName + "\" ";
                    if (caseReport == null)
                    {
                    }                    
                    else if (caseReport.Status == TestCaseStatus.Passed)
                    {
                        // Passed and Unknown cases are self-closing elements; Ignored, Failed and
                        // Timedout cases open an element that holds a failure or reason block and
                        // is closed explicitly.
                        nodeLabel += "asserts=\"0\" success=\"True\" result=\"Success\" executed=\"True\"/>";
                        xmlReports.Add(nodeLabel);
                    }                    
                    else if(caseReport.Status == TestCaseStatus.Ignored)
                    {
                        nodeLabel += "result=\"Ignored\" executed=\"False\">";
                        xmlReports.Add(nodeLabel);
                        CreateFailureReport(caseReport, xmlReports, tab);
                        xmlReports.Add(tab + "</test-case>");                        
                    }
                    else if (caseReport.Status == TestCaseStatus.Failed || 
                             caseReport.Status == TestCaseStatus.Timedout)
                    {
                        // Timed-out cases get the same Failure result as failed ones; only
                        // CreateFailureReport tells them apart, by adding a stack trace just for
                        // Failed.
                        nodeLabel += "asserts=\"0\" success=\"False\" result=\"Failure\" executed=\"True\">";
                        xmlReports.Add(nodeLabel);
                        CreateFailureReport(caseReport, xmlReports, tab);
                        xmlReports.Add(tab + "</test-case>");
                    }
                    else if (caseReport.Status == TestCaseStatus.Unknown)
                    {
                        // Unknown is reported as an Inconclusive result that is marked as not
                        // executed.
                        nodeLabel += "asserts=\"0\" success=\"False\" result=\"Inconclusive\" executed=\"False\"/>";
                        xmlReports.Add(nodeLabel);
                    }
                }
            }
            return xmlReports;
        }
        /// <summary>
        /// Finds report for that namespace
        /// </summary>
        /// <param name="suiteReport"></param>
        /// <param name="namespaceLabel"></param>
        /// <returns></returns>
        private static CompositeTestReport FindTestReport(TestSuiteReport suiteReport, string namespaceLabel)
        {
            // Returns the first report whose namespace equals the label exactly, or null when none
            // does.
            foreach (CompositeTestReport comp_report in suiteReport.Reports)
                if (comp_report.NameSpace == namespaceLabel)
                    return comp_report;
            return null;
        }
        /// <summary>
        /// adds failure informaiton on to the xml reports
        /// </summary>
        /// <param name="caseReport"></param>
        /// <param name="xml"></param>
        /// <param name="tab"></param>
        private static void CreateFailureReport(TestCaseReport caseReport, List<string> xml,string tab)
        {
            // These lines sit one level inside the test-case element, whose own lines use tab.
            if (caseReport.Status == TestCaseStatus.Failed ||
                caseReport.Status == TestCaseStatus.Timedout)
            {
                xml.Add(tab + "  <failure>");
                xml.Add(tab + "    <message>");
                // The message goes into CDATA as it is, without escaping, so markup characters in
                // it need no entity encoding.
                xml.Add(tab + "      <![CDATA[" + caseReport.Message +"]]>");
                xml.Add(tab + "    </message>");
                if (caseReport.Status == TestCaseStatus.Failed)
                {
                    xml.Add(tab + "    <stack-trace>");
                    // The stack trace is a single line built from the case's test function, file
                    // name and line number.
                    xml.Add(tab + "      <![CDATA[at " + caseReport.TestFunction + " in " +
                                        caseReport.FileName + ":" + caseReport.LineNumber + "]]>");
                    xml.Add(tab + "    </stack-trace>");
                }
                xml.Add(tab + "  </failure>");
            }
            else if (caseReport.Status == TestCaseStatus.Ignored)
            {
                // Ignored cases carry their message in a reason element instead of a failure
                // element.
                xml.Add(tab + "  <reason>");
                xml.Add(tab + "    <message>");
                xml.Add(tab + "      <![CDATA[" + caseReport.Message + "]]>");
                xml.Add(tab + "    </message>");
                xml.Add(tab + "  </reason>");
            }
        }

        /// <summary>
        /// converts a test node to xml. returns the new tab
        /// </summary>
        /// <param name="projectStructure"></param>
        /// <param name="suiteReport"></param>
        /// <param name="projectStructure"></param>
        /// <param name="suiteReport"></param>
        /// <param name="tab"></param>
        /// <param name="namespaceLabel"></param>
        /// <param name="xmlReports"></param>
        /// <returns></returns>
        private static string ConvertNodeToXML(ProjectStructure projectStructure, TestSuiteReport suiteReport, string tab, string namespaceLabel, List<string> xmlReports)
        {
            double timeInSeconds;
            string result;
            bool success;
            GetStatusAndSuccessValues(suiteReport, namespaceLabel, out timeInSeconds, out result, out success);
            
            // The time is formatted with the invariant culture. The boolean prints as True or
            // False, and the node name is inserted without escaping.
            string nodeStart = tab + string.Format(CultureInfo.InvariantCulture, "<test-suite time=\"{0}\" name=\"{1}\" asserts=\"0\" success=\"{2}\" result=\"{3}\" ", timeInSeconds,
                projectStructure.Name, success, result);
            nodeStart += "executed=\"True\" ";
            // Test nodes are reported as fixtures and every other node as a namespace; executed is
            // always True at this level.
            string nodeType = projectStructure.Type == ProjectStructureType.Test ? "TestFixture" : "Namespace";
            nodeStart += "type=\"" + nodeType + "\">";
            tab += "  ";

            xmlReports.Add(nodeStart);
            xmlReports.Add(tab + "<results>");
            tab += "  ";
            return tab;
        }

        /// <summary>
        /// obtains the %age status for the node for a given namespace
        /// overall status can only degrade
        /// </summary>
        /// <param name="suiteReport"></param>
        /// <param name="namespaceLabel"></param>
        /// <param name="timeInSeconds"></param>
        /// <param name="result"></param>
        /// <param name="success"></param>
        private static void GetStatusAndSuccessValues(TestSuiteReport suiteReport, string namespaceLabel, out double timeInSeconds, out string result, out bool success)
        {
            // Time and worst status are gathered from every report in scope, not from a single
            // one.
            CompositeTestStatus status = GetStatusForThisScope(suiteReport, namespaceLabel, out timeInSeconds);
            result = string.Empty;
            // Ignored and Passed both count as Success. Unknown, which GetStatusForThisScope
            // returns when no report is in scope, matches no case, which leaves result empty and
            // success False.
            switch (status)
            {
                case CompositeTestStatus.Ignored:
                    result = "Success";
                    break;
                case CompositeTestStatus.Passed:
                    result = "Success";
                    break;
                case CompositeTestStatus.Failed:
                case CompositeTestStatus.Timedout:
                    result = "Failure";
                    break;
                case CompositeTestStatus.Inconclusive:
                    result = "Inconclusive";
                    break;
            }
            success = status == CompositeTestStatus.Passed ||
                      status == CompositeTestStatus.Ignored;
        }

        /// <summary>
        /// finds the worst status for this namespace
        /// </summary>
        /// <param name="suiteReport"></param>
        /// <param name="namespaceLabel"></param>
        /// <param name="timeInSeconds"></param>
        /// <returns></returns>
        private static CompositeTestStatus GetStatusForThisScope(TestSuiteReport suiteReport, string namespaceLabel, out double timeInSeconds)
        {
            // Takes the highest status by enum order among the reports at or below this namespace,
            // by whole segments, so the worst outcome wins and the status can only degrade.
            CompositeTestStatus status = CompositeTestStatus.Unknown;
            timeInSeconds = 0d;
         
            foreach (CompositeTestReport comp_report in suiteReport.Reports)
                if ((comp_report.NameSpace + Test.NameSpaceSeperator).StartsWith(namespaceLabel + Test.NameSpaceSeperator))
                {
                    timeInSeconds += comp_report.TimeConsumed.TotalSeconds;
                    // Relies on the order of the CompositeTestStatus values: the highest value
                    // seen is kept.
                    if (comp_report.CompositeStatus > status)
                        status = comp_report.CompositeStatus;
                }
            return status;
        }

        /// <summary>
        /// Creates the first few lines of the XML report
        /// </summary>
        /// <param name="suiteReport"></param>
        /// <param name="xmlReport"></param>
        /// <param name="projectStructure"></param>
        private static void CreateXMLReportHeader(TestSuiteReport suiteReport, List<string> xmlReport, ProjectStructure projectStructure)
        {
            xmlReport.Add("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");            
            xmlReport.Add("<!--This file represents the results of running a test suite.-->");            
            xmlReport.Add("<!--Test Cases marked [g] represent cases run on ghost-->");
            xmlReport.Add("<!--Test Cases marked [s] represent cases run on simulator-->");
            // The time and date come from the suite's execution stamp, formatted with the fixed
            // HH:mm:ss and yyyy-MM-dd patterns in the invariant culture.
            string guiInfo = string.Format("<test-results time=\"{0}\" ", suiteReport.ExecutionDateTimeStamp.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
            guiInfo += string.Format("date=\"{0}\" ", suiteReport.ExecutionDateTimeStamp.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            // Format index 0 is used twice, so ignored and not-run both carry the ignored count.
            // Inconclusive takes the unknown-case count, failures add the failed and timed-out
            // cases, and errors take the inconclusive count.
            guiInfo += string.Format("invalid=\"0\" skipped=\"0\" ignored=\"{0}\" inconclusive=\"{1}\" not-run=\"{0}\" failures=\"{2}\" errors=\"{3}\" total=\"{4}\" ",
                suiteReport.TotalIgnoredCases, suiteReport.TotalUnknownCases, suiteReport.TotalFailedCases + suiteReport.TotalTimedout,
                suiteReport.TotalInconclusive, suiteReport.TotalCases);            
            guiInfo += "name=\"" + suiteReport.ProjectName + "\">";
            xmlReport.Add(guiInfo);
            // The environment values are read from the running process at formatting time, not
            // taken from the run being reported.
            xmlReport.Add("  <environment nunit-version=\"2.6.2.12296\" clr-version=\"2.0.50727.4927\" os-version=\"" + System.Environment.OSVersion.VersionString + "\" platform=\"" + get_platform_name() + "\" cwd=\"" + System.IO.Directory.GetCurrentDirectory() + "\" machine-name=\"" + System.Environment.MachineName + "\" user=\"" + System.Environment.UserName + "\" user-domain=\"" + System.Environment.UserDomainName + "\"/>");
            // The culture is written as fixed en-US text, whatever the process culture is.
            xmlReport.Add("  <culture-info current-culture=\"en-US\" current-uiculture=\"en-US\"/>");
            double timeInSeconds;
            string result;
            bool success;
            // The root uses only its own name, so it sums time and worst status over every report
            // under it.
            GetStatusAndSuccessValues(suiteReport, projectStructure.Name, out timeInSeconds, out result, out success);            
            // Carries the same attributes as a node's test-suite element, but is typed Assembly
            // and sits at two spaces; its results element, at four spaces, is closed by
            // GenerateReport.
            string nodeStart = "  " + string.Format(CultureInfo.InvariantCulture, "<test-suite time=\"{0}\" name=\"{1}\" asserts=\"0\" success=\"{2}\" result=\"{3}\" ", timeInSeconds,
                projectStructure.Name, success, result);
            nodeStart += "executed=\"True\" ";            
            nodeStart += "type=\"Assembly\">";
            xmlReport.Add(nodeStart);
            xmlReport.Add("    <results>");
        } 

        /// <summary>
        /// returns the name of the platform the program runs on
        /// </summary>
        /// <returns></returns>
        private static string get_platform_name()
        {
            // PlatformID values not listed here give an empty platform attribute.
            switch (System.Environment.OSVersion.Platform)
            {
                case PlatformID.MacOSX:
                    return "MacOSX";
                case PlatformID.Unix:
                    return "Unix";
                case PlatformID.Win32NT:
                    return "Win32NT";
                case PlatformID.Win32S:
                    return "Win32S";
                case PlatformID.Win32Windows:
                    return "Win32Windows";
                case PlatformID.WinCE:
                    return "WinCE";
                case PlatformID.Xbox:
                    return "Xbox";
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Data Members
        /// <summary>
        /// Set once in the constructor; turns a suite into the tree that decides how the report is
        /// nested.
        /// </summary>
        private IProjectStructureGenerator _generator;
        #endregion
    }
}
