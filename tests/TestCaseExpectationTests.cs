/*
 * Checks TestCaseExpectation.FromStringArray, which reads "name:RESULT" lines, with an optional
 * ":message", into expectations.
 */
using BelreNor;
using BelreNor.Parsers;
using Xunit;

namespace Runner.Tests
{
    public class TestCaseExpectationTests
    {
        [Fact]
        public void ReadsOneExpectationALine()
        {
            // The blank line is skipped, leaving three; a message keeps its own colon, and a
            // missing message becomes an empty string.
            var expectations = TestCaseExpectation.FromStringArray(new[] { "test_a:PASS", "", "test_b:FAIL:Expected: 3", "test_c:TIMED_OUT" });

            Assert.Equal(3, expectations.Length);
            Assert.Equal(TestCaseResult.PASS, expectations[0].ExpectedResult);
            Assert.Equal(string.Empty, expectations[0].ExpectedMessage);
            Assert.Equal("test_b", expectations[1].Name);
            Assert.Equal(TestCaseResult.FAIL, expectations[1].ExpectedResult);
            Assert.Equal("Expected: 3", expectations[1].ExpectedMessage);
            Assert.Equal(TestCaseResult.TIMED_OUT, expectations[2].ExpectedResult);
        }

        [Theory]
        [InlineData("test_a")]
        [InlineData("test_a:SKIP")]
        [InlineData(":PASS")]
        public void ALineThatDoesNotReadIsNamed(string line)
        {
            // A line with no result, an unknown result or an empty name throws MetaDataException,
            // and the message quotes the bad line.
            var error = Assert.Throws<MetaDataException>(() => TestCaseExpectation.FromStringArray(new[] { "test_z:PASS", line }));
            Assert.Contains("'" + line + "'", error.Message);
        }
    }
}
