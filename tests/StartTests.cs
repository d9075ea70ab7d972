/*
 * Checks that each Modeling.CreateDocument gives a new numbered object through the editor and a
 * journal line, and that an unknown command name is reported.
 */
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void CreateDocumentGivesAnObjectWithTheEditorsKey()
        {
            string output = Run("Modeling.CreateDocument\nshow @1\nModeling.CreateDocument\nshow @2\nNo.Such\nshow @1\n");

            Assert.Contains("Document = @1", output);
            Assert.Contains("Document = @2", output);
            Assert.Matches(@"editor: CreateEmptyDocument\(\)", output);
            Assert.Contains("journal: Modeling.CreateDocument()", output);
            Assert.Contains("no command or query is registered as No.Such", output);
            // Three DocumentId lines: @1 and @2 must differ, and showing @1 again after the failed
            // No.Such line must print its first id unchanged.
            var ids = System.Text.RegularExpressions.Regex.Matches(output, "DocumentId = (\\S+)");
            Assert.Equal(3, ids.Count);
            Assert.NotEqual(ids[0].Groups[1].Value, ids[1].Groups[1].Value);
            Assert.Equal(ids[0].Groups[1].Value, ids[2].Groups[1].Value);
        }
    }
}
