using System.IO;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    /// <summary>
    /// Modeling tasks: a task made from a saved document opens it when created (once modeling is
    /// initialised), and the commands, events and editor changes that take its Modeling anchor.
    /// In each run @1 is the task and @2 its Modeling anchor.
    /// </summary>
    public class TaskTests
    {
        private const string Init = "AIM.Modeling.InitializeOnStartup";

        /// <summary>
        /// Each call writes a fresh copy of the two-body fixture and returns its path.
        /// </summary>
        private static string Part() => Fixtures.Write(Fixtures.TwoBodies());

        // What the line (its start) printed, up to the next input line or the end of input.
        private static string After(string output, string line, int occurrence = 1)
        {
            // Starting at -1 makes the first search begin at index 0; each later pass searches
            // just past the previous hit, so occurrence 2 finds the second echo of the same line.
            int start = -1;
            for (int i = 0; i < occurrence; i++)
            {
                start = output.IndexOf("> " + line, start + 1);
            }
            // Asserting here makes a missing line fail with its text.
            Assert.True(start >= 0, "no line " + line);
            int end = output.IndexOf("\n> ", start + 1);
            // The last input line has no next "\n> " echo, so its block ends at the
            // WorkspaceAboutToClose event printed at end of input.
            end = end < 0 ? output.IndexOf("\nevent WorkspaceAboutToClose", start) : end;
            return output.Substring(start, end - start);
        }

        [Fact]
        public void ReloadDocumentOpensTheTaskFileOnce()
        {
            // Without initialise on startup the task's creation cannot open its file (modeling is
            // not started: object @3 is left empty); the command starts modeling and opens it.
            string part = Part();
            // The first reload starts modeling and opens the file into a new object @4; the second
            // reload checks that nothing is opened again.
            string output = Run($"task T1 {part}\nModeling.ReloadDocument ModelingAnchor=@2\nshow @2\nshow @4\nModeling.ReloadDocument ModelingAnchor=@2\n");

            Assert.Contains($"editor: OpenFile({part})", After(output, "Modeling.ReloadDocument ModelingAnchor=@2"));
            Assert.Equal("@4", Value(output, "DocumentReference"));
            Assert.Matches("DocumentId = Document\\d+@", output);
            Assert.Equal(part, Value(output, "SaveFilePath"));
            // RaiseIdle lines are removed first, so the second reload may make no editor call
            // other than idle.
            Assert.DoesNotContain("editor:", After(output, "Modeling.ReloadDocument ModelingAnchor=@2", 2).Replace("editor: RaiseIdle()", ""));
        }

        [Fact]
        public void ResyncDocumentSynchronisesAndRenamesTheAssembly()
        {
            // The anchor is shown before and after the resync, giving two AssemblyName lines that
            // must differ.
            string output = Run($"task T1 {Part()}\nshow @2\nModeling.ResyncDocument ModelingAnchor=@2\nshow @2\n", "--feature", Init);

            Assert.Matches(@"editor: ForceModelSynchronization\(Document\d+@", After(output, "Modeling.ResyncDocument ModelingAnchor=@2"));
            var names = Regex.Matches(output, "AssemblyName = (\\S+)");
            Assert.NotEqual(names[0].Groups[1].Value, names[1].Groups[1].Value);
        }

        [Fact]
        public void DuplicateDocumentWritesTheCopyAndPointsANewObjectAtIt()
        {
            string copy = TempPath("copy.scdoc");
            // The copy is written to a new path and becomes object @4, with a DocumentId different
            // from that of the task's own document @3.
            string output = Run($"task T1 {Part()}\nModeling.DuplicateDocument ModelingAnchor=@2 DuplicatedDocumentFilePath={copy}\nshow @3\nshow @4\n", "--feature", Init);

            Assert.True(File.Exists(copy));
            Assert.Equal("@4", Value(output, "DuplicatedDocument"));
            Assert.Equal(copy, Value(output, "SaveFilePath"));
            var ids = Regex.Matches(output, "DocumentId = (\\S+)");
            Assert.NotEqual(ids[0].Groups[1].Value, ids[1].Groups[1].Value);
        }

        [Fact]
        public void UpdateParametersHandsSiValuesAndReportsTheMissingOne()
        {
            // 25 mm and 3 mm reach the editor as 0.025 and 0.003; the document has no Width
            // parameter, so Width is listed under Failures while the anchor still ends Consistent.
            string output = Run($"task T1 {Part()}\ndimension @1 Length 25 mm\ndimension @1 Width 3 mm\nModeling.UpdateParameters ModelingAnchor=@2\nshow @2\n", "--feature", Init);

            Assert.Contains("[Length=0.025, Width=0.003])", output);
            Assert.Equal("Failures: [Width]; UnexpectedResults: []; Warnings: []", Value(output, "Status"));
            Assert.Contains("GeneratedDataState=Consistent", After(output, "show @2"));
        }

        [Fact]
        public void SetDocumentDisplayNameAndRenamingTheTaskRenameTheDocument()
        {
            // Three renamings are checked: creating the task passes the task name T1, the command
            // passes Foo, and renaming the task passes Bar.
            string output = Run($"task T1 {Part()}\nModeling.SetDocumentDisplayName ModelingAnchor=@2 DisplayName=Foo\nrename @1 Bar\n", "--feature", Init);

            Assert.Matches(@"SetDocumentDisplayName\(Document\d+@\S+, T1\)", After(output, "task T1"));
            Assert.Matches(@"SetDocumentDisplayName\(Document\d+@\S+, Foo\)", output);
            Assert.Matches(@"SetDocumentDisplayName\(Document\d+@\S+, Bar\)", After(output, "rename @1 Bar"));
        }

        [Fact]
        public void StartedEditingLoadsTheDocumentAndUpdatesChangedDimensionsUnrecorded()
        {
            // The first edit has only the file path pending: it loads the document, no update.
            string output = Run($"task T1 {Part()}\nedit @1\ndimension @1 Length 25 mm\nedit @1\nshow @2\n");

            // With only the file path pending, the first edit opens the document and does not
            // update; after the dimension change the second edit calls UpdateParameters on the
            // editor with no journal line.
            string first = After(output, "edit @1");
            Assert.Contains("editor: OpenFile(", first);
            Assert.DoesNotContain("UpdateParameters", first);
            Assert.Contains("editor: UpdateParameters(", After(output, "edit @1", 2));
            Assert.DoesNotContain("journal: Modeling.UpdateParameters", output);
            Assert.Contains("GeneratedDataState=Consistent", After(output, "show @2"));
        }

        [Fact]
        public void SelectingADocumentMakesItActiveAndShowsItsWindow()
        {
            // The script's model change is looked up on the active document: the copy has no task.
            string copy = TempPath("copy.scdoc");
            string output = Run($"task T1 {Part()}\nModeling.DuplicateDocument ModelingAnchor=@2 DuplicatedDocumentFilePath={copy}\nselect @3\nselect @4\nModeling.ExecuteScript Script=a.py\n", "--feature", Init);

            // Selecting the copy looks up its windows and shows one; the script then runs on the
            // copy, which has no task, so no TaskModified is raised.
            string selected = After(output, "select @4");
            Assert.Contains($"editor: GetWindowsForDocument(Document2@{copy})", selected);
            Assert.Contains("editor: ShowWindow(", selected);
            string script = After(output, "Modeling.ExecuteScript Script=a.py");
            Assert.Contains($"GetUniqueDocumentKey(Document2@{copy})", script);
            Assert.DoesNotContain("event TaskModified", script);
        }

        [Fact]
        public void AScriptOnTheActiveDocumentMarksItsTaskModified()
        {
            // Here the script runs on the task's own document, so the task is marked modified
            // once.
            string output = Run($"task T1 {Part()}\nModeling.ExecuteScript Script=a.py\nshow @1\n", "--feature", Init);

            Assert.Contains("event TaskModified", After(output, "Modeling.ExecuteScript Script=a.py"));
            Assert.Equal("1", Value(output, "ModifiedCount"));
        }

        [Fact]
        public void OpeningAProjectClosesEachTaskDocument()
        {
            string project = TempPath("p.proj");
            // The project is saved with the task and opened again; the pattern requires the task's
            // window to be closed between ProjectAboutToReplace and ProjectReplaced.
            string output = Run($"task T1 {Part()}\nsave {project}\nopen {project}\n", "--feature", Init);

            string open = After(output, "open " + project);
            Assert.Matches(@"event ProjectAboutToReplace\nevent ModelingCommand\n(editor: .*\n)*editor: CloseWindow\(window \S+\)\n(.*\n)*event ProjectReplaced", open);
        }

        [Fact]
        public void CommandsIgnoreAReferenceThatIsNotAModelingAnchor()
        {
            // @1 is the task, not its anchor; every command must do nothing quietly, with no
            // failure line, no editor call but idle, and a null Status from UpdateParameters.
            string output = Run($"task T1 {Part()}\nModeling.ReloadDocument ModelingAnchor=@1\nModeling.ResyncDocument ModelingAnchor=@1\n" +
                "Modeling.SetDocumentDisplayName ModelingAnchor=@1 DisplayName=X\nModeling.UpdateParameters ModelingAnchor=@1\n", "--feature", Init);

            int start = output.IndexOf("> Modeling.ReloadDocument");
            string commands = output.Substring(start, output.IndexOf("event WorkspaceAboutToClose") - start);
            Assert.DoesNotContain("failed:", commands);
            // The negative lookahead lets "editor: RaiseIdle" through but matches any other editor
            // line.
            Assert.DoesNotMatch("editor: (?!RaiseIdle)", commands);
            Assert.Equal("null", Value(output, "Status"));
        }

        [Fact]
        public void AnAnchorWithNoFilePathOpensNothingUntilAPathIsGiven()
        {
            string part = Part();
            // A task made without a file has nothing to open, so reload, resync and edit leave the
            // anchor's DocumentReference null until a reload gives FilePath, which opens the part
            // as @3.
            string output = Run($"task T1\nModeling.ReloadDocument ModelingAnchor=@2\nModeling.ResyncDocument ModelingAnchor=@2\nedit @1\nshow @2\n" +
                                $"Modeling.ReloadDocument ModelingAnchor=@2 FilePath={part}\nshow @2\n", "--feature", Init);

            string before = output.Substring(0, output.IndexOf("> Modeling.ReloadDocument ModelingAnchor=@2 FilePath"));
            Assert.DoesNotContain("OpenFile", before);
            Assert.DoesNotContain("failed:", before);
            Assert.Contains("DocumentReference = null", After(output, "show @2"));
            Assert.Contains($"editor: OpenFile({part})", output);
            Assert.Contains("DocumentReference = @3", After(output, "show @2", 2));
        }

        [Fact]
        public void UpdatingOnlyDimensionsTheDocumentHasReportsSucceeded()
        {
            // Only Length is changed, a dimension the document has, so nothing is reported
            // missing.
            string output = Run($"task T1 {Part()}\ndimension @1 Length 25 mm\nModeling.UpdateParameters ModelingAnchor=@2\n", "--feature", Init);

            Assert.Equal("Succeeded", Value(output, "Status"));
        }
    }
}
