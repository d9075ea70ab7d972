/*
 * Drives the example program through Run with newline-separated input lines and checks the query
 * answers it prints: the document save path before and after opening a project, an opened
 * document's configuration and part manager, whether model data is valid, face ids mapped from
 * moniker labels, the prototyping container, and what batch mode answers. Each test pulls "Name =
 * value" lines out of the whole output with regular expressions, so the order of the matches
 * follows the order of the input lines.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class QueryTests
    {
        [Fact]
        public void DocumentSavePathIsMadeUnderTheModelingSystemDirectory()
        {
            // The project's only container names SYS as its system directory, so the save path
            // after opening must use SYS where the fresh run used Modeling.
            string project = TempPath("project.json");
            File.WriteAllText(project, "{\"containers\":[{\"key\":\"Modeling\",\"name\":\"Modeling\",\"typeKey\":\"Melmedex.Modeling.Core.Addin:Default\",\"systemDirectory\":\"SYS\",\"objects\":[]}]}");

            // The same query runs before and after "open", so the first DocumentSavePath line is
            // the fresh one and the second the opened one.
            string output = Run($"Modeling.GetDocumentSavePath\nopen {project}\nModeling.GetDocumentSavePath\n");

            var paths = Regex.Matches(output, "DocumentSavePath = (.*)");
            Assert.Equal(2, paths.Count);
            // (.*) stops only at '\n', so on output with CRLF line ends the capture would keep the
            // '\r'.
            string fresh = paths[0].Groups[1].Value.TrimEnd('\r');
            string opened = paths[1].Groups[1].Value.TrimEnd('\r');
            char s = Path.DirectorySeparatorChar;
            Assert.EndsWith($"{s}files{s}dp0{s}Modeling{s}AIM{s}", fresh);
            Assert.EndsWith($"{s}files{s}dp0{s}SYS{s}AIM{s}", opened);
            // The directories must exist after the run, not only be named in the output.
            Assert.True(Directory.Exists(fresh));
            Assert.True(Directory.Exists(opened));
        }

        [Fact]
        public void ConfigurationAndPartManagerShowTheDocumentsOwnParts()
        {
            string file = Fixtures.Write(Fixtures.TwoBodies());

            string output = Run($"Modeling.OpenDocument FilePath={file}\nModeling.GetConfiguration DocumentReference=@1\nModeling.GetPartMgr DocumentReference=@1\n");

            // Both answers list the document's own bodies in order, Plate then Pipe; \S+ skips the
            // file path after the @.
            Assert.Matches(@"ConfigurationPtr = TransferConfigurationWrapper\(Configuration=configuration of Document1@\S+: Plate, Pipe\)", output);
            Assert.Matches(@"PartMgrPtr = part manager of Document1@\S+: Plate, Pipe", output);
        }

        [Fact]
        public void HasValidModelDataOnlyForADocumentWithABody()
        {
            string file = Fixtures.Write(Fixtures.TwoBodies());

            // @1 is the blank created document and @2 the opened two-body file, so the matches
            // read False then True in that order.
            string output = Run($"Modeling.CreateDocument\nModeling.HasValidModelData DocumentReference=@1\nModeling.OpenDocument FilePath={file}\nModeling.HasValidModelData DocumentReference=@2\n");

            var answers = Regex.Matches(output, "Valid = (\\w+)");
            Assert.Equal(2, answers.Count);
            Assert.Equal("False", answers[0].Groups[1].Value);
            Assert.Equal("True", answers[1].Groups[1].Value);
        }

        [Fact]
        public void MappedLocationReferencesFollowTheLabelsAndNeedAModelingAnchor()
        {
            string file = Fixtures.Write(Fixtures.TwoBodies());

            // @1 a blank document, @2 the task, @3 its Modeling anchor; the task's document is active.
            string output = Run($"Modeling.CreateDocument\ntask T1 {file}\n"
                + "Modeling.GetMappedLocationReferences ModelingAnchorDRef=@3 MonikerLabels=Outlet,Top\n"
                + "Modeling.GetMappedLocationReferences ModelingAnchorDRef=@3 MonikerLabels=Top,Nope,Outlet\n"
                + "Modeling.GetMappedLocationReferences ModelingAnchorDRef=@3 MonikerLabels=Nope\n"
                + "show @3\n"
                + "Modeling.GetMappedLocationReferences ModelingAnchorDRef=@2 MonikerLabels=Top\n");

            // The face ids come from "show @3"; checking that top is not empty makes sure that
            // line was printed at all.
            string top = Regex.Match(output, @"face (\d+) Top").Groups[1].Value;
            string outlet = Regex.Match(output, @"face (\d+) Outlet").Groups[1].Value;
            Assert.NotEqual("", top);
            Assert.NotEqual(top, outlet);
            var results = Regex.Matches(output, @"LocationIds = (.*)");
            // Three results, not four: the last query passes the task @2 rather than its anchor,
            // so it fails and prints no LocationIds.
            Assert.Equal(3, results.Count);
            // Ids come back in the order the labels were given; the unknown label Nope is dropped
            // rather than failing the query, and a list of only unknown labels gives [].
            Assert.Equal($"[{outlet}, {top}]", results[0].Groups[1].Value.TrimEnd('\r'));
            Assert.Equal($"[{top}, {outlet}]", results[1].Groups[1].Value.TrimEnd('\r'));
            Assert.Equal("[]", results[2].Groups[1].Value.TrimEnd('\r'));
            Assert.Contains("failed: Anchor is not of type Melmedex.Study.Services.Controls.Modeling.Modeling", output);
        }

        [Fact]
        public void PrototypingContainerIsAddedUnderTheModelingKey()
        {
            string output = Run("CreateAimPrototypingContainer Name=Proto\ncontainers\n");

            Assert.Contains("CreatedContainer = Proto (Modeling)", output);
            Assert.Contains("container Proto (Modeling): Melmedex.Modeling.Core.Addin:Default", output);
            Assert.Contains("journal: CreateAimPrototypingContainer(Name=Proto)", output);
        }

        [Fact]
        public void BatchModeQueriesAnswerNothingWithoutTheEditor()
        {
            string file = Fixtures.Write(Fixtures.TwoBodies());

            // With "-B" the same queries that answered in the earlier test give null and False,
            // and no editor call is made for them.
            string output = Run($"Modeling.OpenDocument FilePath={file}\nModeling.GetConfiguration DocumentReference=@1\nModeling.GetPartMgr DocumentReference=@1\nModeling.HasValidModelData DocumentReference=@1\n", "-B");

            Assert.Equal("null", Value(output, "ConfigurationPtr"));
            Assert.Equal("null", Value(output, "PartMgrPtr"));
            Assert.Equal("False", Value(output, "Valid"));
            Assert.DoesNotContain("editor: GetTransfer", output);
            Assert.DoesNotContain("editor: HasValidModelData", output);
        }
    }
}
