using System;
using System.Collections.Generic;

namespace BelreNor.Parsers
{
    public enum TestCaseResult
    {
        PASS,
        FAIL,
        TIMED_OUT
    }

    /// <summary>
    /// What one test case is expected to give, read from a line of a test's .expectations file.
    /// </summary>
    public class TestCaseExpectation
    {
        public string Name { get; set; }
        public TestCaseResult ExpectedResult { get; set; }
        public string ExpectedMessage { get; set; }

        /// <summary>
        /// Reads "function:PASS|FAIL|TIMED_OUT[:message]" lines; blank lines are skipped and the
        /// message is the rest of the line. Throws MetaDataException naming a line that does not
        /// read.
        /// </summary>
        public static TestCaseExpectation[] FromStringArray(string[] lines)
        {
            if (lines == null) throw new ArgumentException("lines passed null.");

            var expectations            = new List<TestCaseExpectation>();
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;

                var fields              = line.Split(new[] { ':' }, 3);
                var name                = fields[0].Trim();
                var result              = fields.Length > 1 ? fields[1].Trim() : string.Empty;
                if (name.Length == 0 || !Enum.IsDefined(typeof(TestCaseResult), result))
                    throw new MetaDataException("Expectation not understood: '" + line + "'");

                expectations.Add(new TestCaseExpectation
                    {
                          Name              = name
                        , ExpectedResult    = (TestCaseResult) Enum.Parse(typeof(TestCaseResult), result)
                        , ExpectedMessage   = fields.Length > 2 ? fields[2] : string.Empty
                    });
            }
            return expectations.ToArray();
        }
    }
}
