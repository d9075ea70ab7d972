/*
 * These tests drive the example through its line-based input. Each test writes a script of
 * Modeling.* commands mixed with "show @n" (print an object) and "editor" (print the editor's
 * documents, active one and mode). It runs the script in a fresh process through ExampleRun.Run
 * and searches the printed text. Objects are named @1, @2 and so on in the order commands create
 * them. DocumentId is "DocumentN@path" once the document is tied to a file and plain "DocumentN"
 * when it is blank. A failing command prints "failed: ..." and the session goes on, so one run can
 * check a failure and what follows it.
 */
using System.IO;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Writes the two-body fixture under the given name (part.scdoc by default) and returns the
        /// string Fixtures.Write gives, which the tests use as the document's file path.
        /// </summary>
        private static string SavedDocument(string name = "part.scdoc") => Fixtures.Write(Fixtures.TwoBodies(), name);

        [Fact]
        public void OpenDocumentGivesAnObjectWithTheEditorsKeyAndTheFile()
        {
            string path = SavedDocument();

            // Opening the file makes object @1; the asserts check the object's fields, the
            // editor's state and the journal line that records the command with its argument.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nshow @1\neditor\n");

            Assert.Contains("Document = @1", output);
            // The editor's key is its own numbered name joined by @ to the file path, e.g.
            // Document1@/tmp/.../part.scdoc.
            Assert.Contains($"DocumentId = Document1@{path}", output);
            Assert.Contains($"SaveFilePath = {path}", output);
            Assert.Contains($"editor documents = [Document1@{path}], active = Document1@{path}", output);
            Assert.Contains($"journal: Modeling.OpenDocument(FilePath={path})", output);
        }

        [Fact]
        public void SaveDocumentWritesTheFileAndGivesTheActiveDocumentBack()
        {
            string path = SavedDocument();
            string target = TempPath("saved.scdoc");

            // Trace: @1 is opened from path, @2 is a blank Document2, saving @1 to target moves
            // @1's id and SaveFilePath to target, and reopening target makes @3, whose id is
            // Document3@target.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.CreateDocument\n" +
                                $"Modeling.SaveDocument Document=@1 FilePath={target}\nshow @1\neditor\n" +
                                $"Modeling.OpenDocument FilePath={target}\nshow @3\n");

            Assert.True(File.Exists(target));
            Assert.Contains($"DocumentId = Document1@{target}", output);
            Assert.Contains($"SaveFilePath = {target}", output);
            // The trailing comma pins the active id to exactly Document2, with no @path. Saving @1
            // therefore neither makes it active nor gives the blank document a file.
            Assert.Contains("active = Document2,", output);
            Assert.Contains($"DocumentId = Document3@{target}", output);
            Assert.DoesNotContain("failed:", output);
        }

        [Fact]
        public void AFailedSaveKeepsTheDocumentSoTheNextSaveWritesIt()
        {
            string target = TempPath("saved.scdoc");

            // The first target lies inside a folder named saved.scdoc that TempPath never creates,
            // so that save fails. The second save to target itself must then succeed for the same
            // object.
            string output = Run($"Modeling.CreateDocument\nModeling.SaveDocument Document=@1 FilePath={Path.Combine(target, "x.scdoc")}\n" +
                                $"Modeling.SaveDocument Document=@1 FilePath={target}\nshow @1\n");

            Assert.Contains("failed:", output);
            Assert.True(File.Exists(target));
            Assert.Contains($"DocumentId = Document1@{target}", output);
        }

        [Fact]
        public void CloseDocumentDropsItFromTheEditorAndKeepsObjectAndFile()
        {
            string path = SavedDocument();

            // After closing, "show @1" still prints the object, so closing only drops the document
            // from the editor.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.CloseDocument Document=@1\neditor\nshow @1\n");

            Assert.Contains("editor documents = [], active = null", output);
            Assert.Contains($"DocumentId = Document1@{path}", output);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void RemoveDocumentDeletesTheFileAndTheObject()
        {
            string path = SavedDocument();

            // Removing makes "show @1" fail and deletes the file; the .bak check also asserts that
            // no backup copy is left behind.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.RemoveDocument Document=@1\neditor\nshow @1\n");

            Assert.Contains("editor documents = [], active = null", output);
            Assert.Contains("failed: no object @1", output);
            Assert.False(File.Exists(path));
            Assert.False(File.Exists(path + ".bak"));
        }

        [Fact]
        public void ReplaceDocumentOpensTheFileOrMakesABlankOne()
        {
            string old = SavedDocument("old.scdoc");
            string replacement = SavedDocument("new.scdoc");

            // Trace: @1 is opened from old, and replacing it with the replacement file removes @1
            // and makes @2 from that file. Replacing @2 with DeleteFiles=false and no FilePath
            // keeps @2 and its file and makes a blank @3, which becomes the editor's only and
            // active document.
            string output = Run($"Modeling.OpenDocument FilePath={old}\n" +
                                $"Modeling.ReplaceDocument DocumentToReplace=@1 FilePath={replacement}\nshow @1\nshow @2\n" +
                                "Modeling.ReplaceDocument DocumentToReplace=@2 DeleteFiles=false\nshow @2\nshow @3\neditor\n");

            // The first replace passes no DeleteFiles, and the old file is deleted.
            Assert.False(File.Exists(old));
            Assert.Contains("failed: no object @1", output);
            Assert.Contains($"DocumentId = Document2@{replacement}", output);
            // DeleteFiles=false: the old object and its file stay; the new one is blank.
            Assert.True(File.Exists(replacement));
            Assert.DoesNotContain("failed: no object @2", output);
            // The "\n" right after Document3 shows the id has no @path suffix, so the new document
            // is blank.
            Assert.Contains("DocumentId = Document3\n", output);
            Assert.Contains("editor documents = [Document3], active = Document3", output);
        }

        [Fact]
        public void ClearAllDocumentsEmptiesTheEditorAndTheContainer()
        {
            string path = SavedDocument();

            // ClearAllDocuments removes both the opened object and the created one, so both shows
            // fail.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.CreateDocument\nModeling.ClearAllDocuments\neditor\nshow @1\nshow @2\n");

            Assert.Contains("editor documents = [], active = null", output);
            Assert.Contains("failed: no object @1", output);
            Assert.Contains("failed: no object @2", output);
        }

        [Fact]
        public void SetActiveDocumentSetsTheModeAndTheAddinsActiveDocument()
        {
            string path = SavedDocument();
            string target = TempPath("other.scdoc");

            // Saving another document gives the active one its window back, so that shows which is active.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.CreateDocument\nModeling.SetActiveDocument Document=@1\n" +
                                $"Modeling.SaveDocument Document=@2 FilePath={target}\neditor\n");

            Assert.Contains("editor: SetMode(Design)", output);
            // The @path suffix shows that @1 is active and not @2, which after saving would print
            // as Document2@target.
            Assert.Contains($"active = Document1@{path}, mode = Design", output);
        }

        [Fact]
        public void ExecuteScriptRunsAgainstTheActiveDocumentAndRefusesABlankOne()
        {
            // Two blank documents are created and the second, Document2, is active. So Move(1)
            // lands in Document2's script list, and the empty Script= fails.
            string output = Run("Modeling.CreateDocument\nModeling.CreateDocument\nModeling.ExecuteScript Script=Move(1)\nModeling.ExecuteScript Script=\neditor\n");

            Assert.Contains("editor Document2 scripts = [Move(1)]", output);
            Assert.Contains("journal: Modeling.ExecuteScript(Script=Move(1))", output);
            // The failure message ends with the empty argument, so the text runs straight into the
            // newline.
            Assert.Contains("failed: ExecuteScript command failed with the argument: \n", output);
            Assert.DoesNotContain("editor Document1 scripts", output);
        }

        [Fact]
        public void AnIdTheEditorDoesNotKnowChangesNothingInTheEditor()
        {
            string path = SavedDocument();
            string target = TempPath("never.scdoc");

            // @1 is closed, so its DocumentId is no longer held by the editor.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.CreateDocument\nModeling.CloseDocument Document=@1\n" +
                                $"Modeling.SetActiveDocument Document=@1\nModeling.SaveDocument Document=@1 FilePath={target}\n" +
                                "Modeling.CloseDocument Document=@1\nModeling.RemoveDocument Document=@1\neditor\nshow @1\n");

            // Removing the one expected show failure means any other "failed:" line fails the
            // test. This asserts that SetActiveDocument, SaveDocument, CloseDocument and
            // RemoveDocument on the unknown id all pass quietly.
            Assert.DoesNotContain("failed: ", output.Replace("failed: no object @1", ""));
            // The save on the unknown id writes no file.
            Assert.False(File.Exists(target));
            // Document2 stays the only and active document, so activating and closing @1 changed
            // nothing in the editor.
            Assert.Contains("editor documents = [Document2], active = Document2,", output);
            // Removing still deletes the object.
            Assert.Contains("failed: no object @1", output);
        }

        [Fact]
        public void AMissingDocumentArgumentClosesAndRemovesNothing()
        {
            string path = SavedDocument();

            // CloseDocument and RemoveDocument with no Document= argument neither fail nor act:
            // the editor still lists Document1 and the file remains.
            string output = Run($"Modeling.OpenDocument FilePath={path}\nModeling.CloseDocument\nModeling.RemoveDocument\neditor\nshow @1\n");

            Assert.DoesNotContain("failed:", output);
            Assert.Contains($"editor documents = [Document1@{path}]", output);
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void AFailedOpenPrintsTheEditorsErrorThenFailsAndTheSessionGoesOn()
        {
            string missing = TempPath("missing.scdoc");
            string path = SavedDocument();

            // The later open is shown as @2 while its id is Document1. The failed open used up @1
            // but left the editor no document.
            string output = Run($"Modeling.OpenDocument FilePath={missing}\neditor\nModeling.OpenDocument FilePath={path}\nshow @2\n");

            // IndexOf gives -1 when a text is missing, so the assert needs both lines to be
            // present and the editor's error to come before the failure. The output is passed as
            // the message shown on failure.
            int error = output.IndexOf($"message Error: Could not open {missing}");
            int failure = output.IndexOf($"failed: Import of {missing} failed");
            Assert.True(error >= 0 && failure > error, output);
            Assert.Contains("editor documents = [], active = null", output);
            Assert.Contains($"DocumentId = Document1@{path}", output);
        }
    }
}
