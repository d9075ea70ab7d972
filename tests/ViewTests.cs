/*
 * Checks the embedded modeling view and the editor's lifetime by splitting each run's output at
 * the echoed input lines and testing single blocks. The view is set up (DetachAll) on the first
 * Modeling command, or when the workspace opens with InitializeOnStartup; the editor window is
 * parented, sized and shown, and gets idle only while visible. Closing the view or returning from
 * the editor finishes editing, and closing the workspace or ending input stops the editor only
 * when modeling started in that same workspace.
 */
using System.Text.RegularExpressions;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class ViewTests
    {
        private const string Stop = "editor: Stop()";

        /// <summary>What the example printed: [0] at start, [i] for the i-th input line (the last
        /// one with what end of input printed).</summary>
        private static string[] Blocks(string output) => Regex.Split(output, "^> ", RegexOptions.Multiline);

        [Fact]
        public void ModelingViewIsRegisteredOnTheFirstModelingCommand()
        {
            var b = Blocks(Run("Modeling.IsModelingViewActive\ninvoker IsModelingViewActiveInvoker\n" +
                               "Modeling.CreateDocument\nModeling.IsModelingViewActive\ninvoker IsModelingViewActiveInvoker\n"));

            // Block 0 is printed before any input; without the feature nothing is set up yet.
            Assert.DoesNotContain("DetachAll", b[0]);
            Assert.Contains("IsActive = False", b[1]);
            Assert.Contains("IsModelingViewActiveInvoker.InvokeAndWait = False", b[2]);
            Assert.Contains("editor: DetachAll(True)", b[3]);
            Assert.Contains("IsActive = True", b[4]);
            Assert.Contains("IsModelingViewActiveInvoker.InvokeAndWait = True", b[5]);
        }

        [Fact]
        public void InitializeOnStartupMakesTheViewWhenTheWorkspaceOpens()
        {
            var b = Blocks(Run("Modeling.IsModelingViewActive\n", "--feature", "AIM.Modeling.InitializeOnStartup"));

            Assert.Contains("editor: DetachAll(True)", b[0]);
            Assert.Contains("IsActive = True", b[1]);
        }

        [Fact]
        public void EditorWindowIsParentedSizedAndGetsIdleOnlyWhileVisible()
        {
            var b = Blocks(Run("Modeling.CreateDocument\nModeling.IsModelingViewActive\ncloseview\nModeling.IsModelingViewActive\n"));

            // Both window handles given to SetParent must be non-zero, and the first is then
            // positioned at 0,0 with size 1024 by 768.
            var parent = Regex.Match(b[1], @"editor: SetParent\((0x\w+), (0x\w+)\)");
            Assert.True(parent.Success, b[1]);
            Assert.NotEqual("0x0", parent.Groups[1].Value);
            Assert.NotEqual("0x0", parent.Groups[2].Value);
            Assert.Contains($"editor: SetWindowPos({parent.Groups[1].Value}, 0x0, 0, 0, 1024, 768, 64)", b[1]);
            Assert.Contains("editor: EmbeddedWindowVisible(True)", b[1]);
            Assert.Contains("editor: RaiseIdle()", b[2]);
            Assert.Contains("editor: EmbeddedWindowVisible(False)", b[3]);
            // Once the view is closed and the window hidden, neither that block nor the following
            // query raises idle.
            Assert.DoesNotContain("RaiseIdle", b[3] + b[4]);
            Assert.Contains("IsActive = False", b[4]);
        }

        [Fact]
        public void CloseViewAndEditorReturnEachFinishEditing()
        {
            var b = Blocks(Run("Modeling.CreateDocument\ncloseview\nreturn\n"));

            Assert.DoesNotContain("FinishedEditing", b[1]);
            Assert.Contains("event FinishedEditing", b[2]);
            Assert.Contains("event FinishedEditing", b[3]);
        }

        [Fact]
        public void ClosingTheWorkspaceReleasesTheEditorOnlyOnceModelingStarted()
        {
            // The first closeworkspace comes before any modeling and makes no editor call; after
            // reopening and creating a document, closing closes its window, asks OkToClose, then
            // stops the editor, in that order.
            var b = Blocks(Run("closeworkspace\nopenworkspace ASim\nModeling.CreateDocument\ncloseworkspace\n",
                               "--feature", "AIM.Modeling.Scripting"));

            Assert.Contains("event WorkspaceAboutToClose", b[1]);
            Assert.DoesNotContain("editor:", b[1]);
            Assert.Matches(@"event WorkspaceAboutToClose\s+editor: GetWindowsForDocument\(Document1\)\s+editor: CloseWindow\(window \w+\)\s+editor: OkToClose\(\)\s+editor: Stop\(\)", b[4]);
        }

        [Fact]
        public void EndOfInputUnloadsAndUnregistersTheCommands()
        {
            var b = Blocks(Run("Modeling.CreateDocument\n"));

            Assert.Contains("Document = @1", b[1]);
            Assert.Contains("event WorkspaceAboutToClose", b[1]);
            Assert.Contains(Stop, b[1]);
            Assert.EndsWith("unloaded; registered: []", b[1].TrimEnd());
        }

        [Fact]
        public void WorkspaceEventsOfAnotherWorkspaceAreIgnored()
        {
            // The document is created while another workspace is open, so that workspace's closing
            // does not stop the editor.
            var b = Blocks(Run("openworkspace Other\nModeling.CreateDocument\nModeling.IsModelingViewActive\ncloseworkspace\n"));

            Assert.Contains("Document = @1", b[2]);
            Assert.Contains("IsActive = False", b[3]);
            Assert.Contains("event WorkspaceAboutToClose", b[4]);
            Assert.DoesNotContain(Stop, b[4]);
        }

        [Fact]
        public void SizesOfZeroOrLessAreIgnored()
        {
            // A width or height of zero or less is ignored; only the last resize, 800 by 600,
            // moves the window.
            var b = Blocks(Run("Modeling.CreateDocument\nresize 0 500\nresize 800 -1\nresize 800 600\n"));

            Assert.DoesNotContain("SetWindowPos", b[2] + b[3]);
            Assert.Matches(@"editor: SetWindowPos\(0x\w+, 0x0, 0, 0, 800, 600, 64\)", b[4]);
        }
    }
}
