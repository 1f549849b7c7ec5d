/*
 * Writes a suite's results to an XML file when the settings ask for one, using the injected
 * formatter to build the lines and the injected file abstraction to write them.
 */
using System;
using Runner.Core.Suites;
using SystemInterface.IO;

namespace Runner.Core
{
    public class XMLReportFileGenerator : IXMLReportFileGenerator
    {
        public XMLReportFileGenerator(ISuiteReportToXMLFormatter xmlFormatter, IFile file)
        {
            _formatter = xmlFormatter;
            _file = file;
        }

        public void CreateXMLFile(TestSuiteReport report, TestExecutionSettings settings, TestSuite suite)
        {
            if (report == null)
                throw new ArgumentNullException("report");
            if (settings == null)
                throw new ArgumentNullException("settings");
            if (suite == null)
                throw new ArgumentNullException("suite");

            // With CreateXMLReport off, nothing is formatted or written, but null arguments still
            // raise ArgumentNullException first.
            if (settings.CreateXMLReport)
            {
                string[] xmlReport = _formatter.GenerateReport(suite, report);
                _file.WriteAllLines(settings.XMLReportFileName, xmlReport);
            }
        }
        private ISuiteReportToXMLFormatter _formatter;
        private IFile _file;
    }
}
