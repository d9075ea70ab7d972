/*
 * Checks command journaling and deferred command futures. A script run inside a command is
 * journaled as RunScript of a file holding the script text. A registered command's Journal writes
 * one session line without running the command, matching arguments to fields by name. Each
 * ModelingCommand event runs its future once, and CommandFutureMap hands each future out once. A
 * saved project reopens with its documents and tasks, and the editor starts only when the project
 * holds modeling documents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melmedex.Core;
using Melmedex.Core.DataModel;
using Melmedex.Modeling.Core.Journaling;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class JournalTests
    {
        /// <summary>
        /// Regex.Escape makes parentheses and dots in the text count literally.
        /// </summary>
        private static int Count(string output, string text) => Regex.Matches(output, Regex.Escape(text)).Count;

        [Fact]
        public void ScriptIsJournaledAsARunScriptOfTheJournalFileOnlyInsideACommand()
        {
            // Box(1) runs through a modeling command; editorscript Box(2) runs straight in the
            // editor outside any command.
            string output = Run("Modeling.CreateDocument\nModeling.ExecuteScript Script=Box(1)\neditorscript Box(2)\n",
                "--feature", "AIM.Modeling.Journaling");

            // The journaled file path is captured so the script text written to it can be read
            // back.
            var runScript = Regex.Match(output, @"journal: Modeling.ExecuteScript\(Script=Box\(1\)\)\njournal: RunScript\(FilePath=(.+)\)\n");
            Assert.True(runScript.Success, output);
            // The editor's own script run (outside a command) reaches the add-in but writes nothing.
            Assert.Contains("editor: ExecuteScript(Box(2))", output);
            Assert.Equal(1, Count(output, "journal: RunScript"));
            Assert.Equal("Box(1)", File.ReadAllText(runScript.Groups[1].Value).Trim());
        }

        [Fact]
        public void JournalRecordsARegisteredCommandWithoutRunningIt()
        {
            var session = Session.Start();
            // The command is looked up without the Modeling prefix, which the journal line adds.
            Assert.True(new CommandRegistrar().TryGetCommand("ExecuteScript", out var info));

            // Running it would need the add-in (its future goes to Addin.Instance); journaling does not.
            info.Journal(session.RootContext, new Dictionary<string, object> { ["Script"] = "Box(3)" });

            Assert.Equal(new[] { "Modeling.ExecuteScript(Script=Box(3))" }, session.Journal);
        }

        [Fact]
        public void JournalSetsEachArgumentOnTheFieldOfItsName()
        {
            var session = Session.Start();
            new CommandRegistrar().TryGetCommand("ReplaceDocument", out var info);

            // The arguments are given out of order. The journal line follows the command's field
            // order, prints false as False and the reference with id 5 as @5.
            info.Journal(session.RootContext, new Dictionary<string, object>
            {
                ["DeleteFiles"] = false,
                ["FilePath"] = "b.scdoc",
                ["DocumentToReplace"] = new DataReference(null, 5, "DocumentObject"),
            });
            // An unknown argument name throws. The single journal entry checked below shows it
            // wrote no line.
            Assert.ThrowsAny<Exception>(() => info.Journal(session.RootContext, new Dictionary<string, object> { ["NoSuchField"] = 1 }));

            Assert.Equal(new[] { "Modeling.ReplaceDocument(FilePath=b.scdoc, DocumentToReplace=@5, DeleteFiles=False)" }, session.Journal);
        }

        [Fact]
        public void EachModelingCommandEventRunsItsFutureOnce()
        {
            // The first command initialises modeling, which runs two more modeling commands inside it.
            string output = Run("Modeling.CreateDocument\n");

            // Three events but one of each sync call, so the nested commands do not rerun the
            // outer command's future.
            Assert.Equal(3, Count(output, "event ModelingCommand"));
            Assert.Equal(1, Count(output, "editor: SetPrecision("));
            Assert.Equal(1, Count(output, "editor: SetBackGroundColor("));
            Assert.Equal(1, Count(output, "editor: CreateEmptyDocument()"));
        }

        [Fact]
        public void AFutureIsHandedOutOnce()
        {
            var map = new CommandFutureMap();
            var guid = Guid.NewGuid();
            int runs = 0;
            // The future adds args["n"] to runs. Adding a second future under the same guid throws
            // ArgumentException.
            map.AddFuture(guid, new CommandFuture((args, created) => runs += (int)args["n"], new Dictionary<string, object> { ["n"] = 1 }, null));
            Assert.Throws<ArgumentException>(() => map.AddFuture(guid, new CommandFuture((a, c) => { }, null, null)));

            map.ExtractFuture(guid).Execute();

            Assert.Equal(1, runs);
            // Extracting removes the future, so a second extract of the same guid returns null, as
            // does an unknown guid.
            Assert.Null(map.ExtractFuture(guid));
            Assert.Null(map.ExtractFuture(Guid.NewGuid()));
        }

        [Fact]
        public void OpeningASavedProjectBringsBackItsDocumentsAndTasksAndInitialisesModelingOnlyWhenItHasSome()
        {
            string empty = TempPath("empty.json");
            string project = TempPath("project.json");
            string part = Fixtures.Write(Fixtures.TwoBodies());
            // The empty project is saved before any modeling. The full one holds two documents, a
            // task on the part file, and Length set to 30 mm.
            Run($"save {empty}\nModeling.CreateDocument\nModeling.CreateDocument\ntask T {part}\ndimension @3 Length 30 mm\nsave {project}\n");

            string output = Run($"open {empty}\nopen {project}\nshow @1\nshow @2\nedit @3\n");

            // opens[1] is the empty project's output and opens[2] the full project's, including
            // all commands after it.
            var opens = output.Split("> open ");
            Assert.Contains("modeling initialised = False", opens[1]);
            Assert.DoesNotContain("editor: Start(", opens[1]);
            Assert.Contains("editor: Start(", opens[2]);
            Assert.Contains("modeling initialised = True", opens[2]);
            Assert.Contains("container Modeling (Modeling): system directory Modeling", opens[2]);
            Assert.Contains("DocumentId = Document1", output);
            Assert.Contains("DocumentId = Document2", output);
            Assert.Equal(2, Count(output, "TypeKey=Melmedex.Modeling.Core.Addin:Default"));
            // Reopening and showing write no journal lines; only the edit afterwards may.
            Assert.DoesNotContain("journal:", output.Substring(0, output.IndexOf("> edit")));
            // The task's document, open in the first run's editor only, is opened again with its dimension.
            Assert.Matches($@"> edit @3\n(.*\n)*editor: OpenFile\({Regex.Escape(part)}\)\n(.*\n)*editor: UpdateParameters\(\S+, \[Length=0.03\]\)", output);
        }
    }
}
