/*
 * Runs the example program with environment variables, scripted input and feature flags, then
 * checks the printed trace of editor calls made when modeling is first initialised. It checks when
 * the editor starts and with which flags, and which locale, units, precision and background colour
 * it receives. It also checks which Scripting modules run for the current script version.
 * EditorDirectory builds a temp folder of placeholder module files, ScriptsRun recovers the module
 * names in run order, and Lines filters trace lines by prefix. Later tests change units,
 * preferences, theme and script version after start and check the resynchronising calls,
 * fallbacks, refusals and batch-mode warnings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SpaceClaim;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class InitializationTests
    {
        /// <summary>
        /// Feature flag under which the Scripting modules run; the unit-sync test omits it and
        /// expects no script runs at all.
        /// </summary>
        private const string Scripting = "AIM.Modeling.Scripting";
        /// <summary>
        /// Exact warning printed in batch mode; the batch test checks it comes immediately before
        /// the created document's reference.
        /// </summary>
        private const string BatchWarning = "message Warning: Modeling API execution is not enabled in Batch mode.";

        /// <summary>An editor directory whose Scripting folder holds these module files.</summary>
        private static string EditorDirectory(params string[] modules)
        {
            // The editor directory is the folder of a temp path, not the path itself, and the
            // Scripting subfolder is created inside it.
            string directory = Path.GetDirectoryName(TempPath("editor"));
            Directory.CreateDirectory(Path.Combine(directory, "Scripting"));
            foreach (var module in modules)
            {
                // The file content is only a comment naming the module. Tests check which files
                // ran, by name and full path, never what they do.
                File.WriteAllText(Path.Combine(directory, "Scripting", module + ".py"), "# " + module);
            }
            return directory;
        }

        /// <summary>
        /// The greedy .* makes the capture start after the last slash or backslash, so either
        /// separator works. For example, "script run: /t/Scripting/LoadSCDMAPIModuleV18.py" yields
        /// LoadSCDMAPIModuleV18.
        /// </summary>
        private static string[] ScriptsRun(string output) =>
            Regex.Matches(output, @"script run: .*[/\\](\w+)\.py").Select(m => m.Groups[1].Value).ToArray();

        /// <summary>
        /// Splitting on \n and trimming \r lets the prefix checks and equality checks pass with
        /// either line ending.
        /// </summary>
        private static IEnumerable<string> Lines(string output, string prefix) =>
            output.Split('\n').Where(l => l.StartsWith(prefix)).Select(l => l.TrimEnd('\r'));

        [Fact]
        public void FirstModelingCommandStartsTheEditorWithTheSessionsSettingsAndModules()
        {
            // The editor directory holds the V18 module and utilities plus a V17 module; the other
            // directory holds only the V18 types file.
            string editor = EditorDirectory("LoadSCDMAPIModuleV18", "LoadSCDMAPIUtilitiesV18", "LoadSCDMAPIModuleV17");
            string other = EditorDirectory("LoadSCDMAPITypesV18");
            var env = new Dictionary<string, string> { ["SC_EXE_DIR"] = editor, ["SC_EXE_FOLDER"] = other };

            // The second CreateDocument checks that the editor starts once, not once per modeling
            // command.
            string output = Run(env, "pref PreferredLanguage ja\nModeling.CreateDocument\nModeling.CreateDocument\n",
                "--feature", Scripting, "--feature", "AIM.Modeling.Journaling");

            Assert.Single(Lines(output, "editor: Start("));
            Assert.Contains("editor: Start([AIMJournaling], ", output);
            // Start must come before the first document is created.
            Assert.True(output.IndexOf("editor: Start(") < output.IndexOf("editor: CreateEmptyDocument()"), output);
            Assert.Contains("editor: SetLocale(ja-jp)", output);
            // Unit synchronisation runs in this order: angle unit, a length-unit validity check,
            // the length unit, then precision.
            Assert.Contains("editor: SetAngleUnit(Radians)\neditor: IsValidLengthUnitChange(Meters)\neditor: SetLengthUnit(Meters)\neditor: SetPrecision(6)", output);
            Assert.Contains("editor: SetBackGroundColor((243, 243, 243))", output);
            // SC_EXE_DIR wins over SC_EXE_FOLDER; the absent types file is skipped, V17 is not this version.
            Assert.Equal(new[] { "LoadSCDMAPIModuleV18", "LoadSCDMAPIUtilitiesV18" }, ScriptsRun(output));
            // The full path proves the module came from the SC_EXE_DIR folder.
            Assert.Contains($"script run: {Path.Combine(editor, "Scripting", "LoadSCDMAPIModuleV18.py")}", output);
        }

        [Fact]
        public void EditorDirectoryFallsBackToScExeFolderAndLocaleZhIsMapped()
        {
            string folder = EditorDirectory("LoadSCDMAPIModuleV18");
            var env = new Dictionary<string, string> { ["SC_EXE_FOLDER"] = folder };

            string output = Run(env, "pref PreferredLanguage zh\nModeling.CreateDocument\n", "--feature", Scripting);

            Assert.Contains("editor: ShowScriptEditor(True)", output);
            // Without the journaling feature, Start gets an empty flag list.
            Assert.Contains("editor: Start([], ", output);
            // The zh preference maps to zh-hanS, where ja in the first test maps to ja-jp.
            Assert.Contains("editor: SetLocale(zh-hanS)", output);
            Assert.Contains($"script run: {Path.Combine(folder, "Scripting", "LoadSCDMAPIModuleV18.py")}", output);
        }

        [Fact]
        public void UnitSystemDigitsAndThemeChangesResynchroniseTheEditor()
        {
            var env = new Dictionary<string, string> { ["SC_EXE_DIR"] = EditorDirectory("UnloadSCDMAPITypesV18", "LoadSCDMAPIModuleV17") };

            string output = Run(env, "Modeling.CreateDocument\npref NumberOfSignificantDigits 4\nunits NMM\npref AIM.Theme Dark\n"
                + "pref AIM.Theme White\nunits KMS\nscriptversion 19.3 18.2\n");

            // Precision is 6 at start, then 4 after the digits preference; a later resync sends 4
            // again.
            Assert.Equal(new[] { "editor: SetPrecision(6)", "editor: SetPrecision(4)", "editor: SetPrecision(4)" }, Lines(output, "editor: SetPrecision"));
            Assert.Contains("> units NMM\nevent ModelingCommand\neditor: SetAngleUnit(Degrees)\neditor: IsValidLengthUnitChange(Millimeters)\neditor: SetLengthUnit(Millimeters)\n", output);
            // 147, 149, 152 follows the Dark theme and 255, 255, 255 follows the White theme.
            Assert.Contains("editor: SetBackGroundColor((147, 149, 152))", output);
            Assert.Contains("editor: SetBackGroundColor((255, 255, 255))", output);
            // For units KMS the editor's length falls back to Meters, and a failure line explains
            // the fallback.
            Assert.Contains("editor: SetLengthUnit(Meters)\nfailed: Error Setting Geometry Length Unit: The selected Metric length unit is not supported by the geometry editor. The geometry editor length unit has been set to the default \"meter\" Metric length unit.", output);
            // Without the scripting feature a script version change runs nothing.
            Assert.Empty(ScriptsRun(output));
        }

        [Fact]
        public void LengthUnitsTheEditorLacksFallBackAndAnOversizedModelRefusesTheChange()
        {
            var dam = new DocumentDescription { DisplayName = "Dam" };
            var body = new BodyDescription { Id = 1, Name = "Wall" };
            body.Faces.Add(new FaceDescription { Id = 11, Label = "A", Centroid = new[] { 0.0, 0, 0 }, Normal = new[] { 0.0, 0, 1 } });
            // The second face's centroid is 2e5 m from the first, so the model spans 200 km.
            body.Faces.Add(new FaceDescription { Id = 12, Label = "B", Centroid = new[] { 2e5, 0, 0 }, Normal = new[] { 0.0, 0, -1 } });
            dam.Bodies.Add(body);
            string file = Fixtures.Write(dam);

            string output = Run($"Modeling.CreateDocument\nunits DMS\nunits MIS\nunits YDS\nunits BFT\nunits CGS\nunits BIN\nunits SI\n"
                + $"Modeling.OpenDocument FilePath={file}\nunits NMM\n");

            // The eight length settings are the initial one plus one for each of the seven unit
            // commands before the open. The final NMM, refused for this model, sends no
            // SetLengthUnit.
            Assert.Equal(new[] { "Meters", "Meters", "Feet", "Feet", "Feet", "Centimeters", "Inches", "Meters" },
                Lines(output, "editor: SetLengthUnit(").Select(l => l.Substring(22).TrimEnd(')')));
            // There are nine angle settings, one more than the length settings: NMM still sets
            // Degrees even though its length change is refused.
            Assert.Equal(new[] { "Radians", "Radians", "Degrees", "Degrees", "Degrees", "Degrees", "Degrees", "Radians", "Degrees" },
                Lines(output, "editor: SetAngleUnit(").Select(l => l.Substring(21).TrimEnd(')')));
            // These counts cover the fallbacks: one metric fallback to meters and two imperial
            // fallbacks to feet.
            Assert.Equal(1, Regex.Matches(output, "default \"meter\" Metric").Count);
            Assert.Equal(2, Regex.Matches(output, "default \"feet\" Imperial").Count);
            // 200 km would measure more than 1e8 mm: the change is refused, the length unit is kept.
            Assert.Contains("editor: IsValidLengthUnitChange(Millimeters)\nfailed: Error Setting Geometry Length Unit: One or more geometry models had a unit system defined that is incompatible", output);
        }

        [Fact]
        public void ScriptVersionChangeIsRememberedBeforeInitialisationAndSwapsModulesAfter()
        {
            var env = new Dictionary<string, string> { ["SC_EXE_DIR"] = EditorDirectory("LoadSCDMAPIModuleV18", "LoadSCDMAPIModuleV17",
                "LoadSCDMAPITypesV17", "UnloadSCDMAPITypesV18", "UnloadSCDMAPIUtilitiesV18") };

            // The first scriptversion comes before initialisation. Its target, 18.2, is remembered
            // and applied when the editor starts.
            string output = Run(env, "scriptversion 19.3 18.2\nModeling.CreateDocument\nscriptversion 18.2 19.3\nscriptversion 19.3 18.2\n", "--feature", Scripting);

            // The first two runs come at start for 18.2, the next three from the change to 19.3,
            // and the last two from the change back to 18.2.
            Assert.Equal(new[] { "LoadSCDMAPIModuleV17", "LoadSCDMAPITypesV17", "LoadSCDMAPIModuleV18",
                "UnloadSCDMAPITypesV18", "UnloadSCDMAPIUtilitiesV18", "LoadSCDMAPIModuleV17", "LoadSCDMAPITypesV17" }, ScriptsRun(output));
        }

        [Fact]
        public void ScriptVersionThresholdsAre19Point3And18Point2()
        {
            var env = new Dictionary<string, string> { ["SC_EXE_DIR"] = EditorDirectory("LoadSCDMAPIModuleV16", "LoadSCDMAPIModuleV17",
                "LoadSCDMAPIModuleV18", "UnloadSCDMAPITypesV16", "UnloadSCDMAPITypesV17", "UnloadSCDMAPITypesV18") };

            string output = Run(env, "Modeling.CreateDocument\nscriptversion 19.2.9 19.3\nscriptversion 18.1.9 18.2\n", "--feature", Scripting);

            // The start run uses the default version. 19.2.9 maps to the V17 files and 19.3 to
            // V18. 18.1.9 maps to V16 and 18.2 to V17, so each threshold is inclusive.
            Assert.Equal(new[] { "LoadSCDMAPIModuleV18", "UnloadSCDMAPITypesV17", "LoadSCDMAPIModuleV18",
                "UnloadSCDMAPITypesV16", "LoadSCDMAPIModuleV17" }, ScriptsRun(output));
        }

        [Fact]
        public void BeamMeshingAddsMeshingIntegrationAndBeamsOnce()
        {
            // At load with InitializeOnStartup: no modeling command is needed.
            string alone = Run("", "--feature", "AIM.Modeling.InitializeOnStartup", "--feature", "AIM.MeshModeling.BeamMeshing");
            // Here BeamGeometry and FacetTools are combined with BeamMeshing, and a CreateDocument
            // command triggers start.
            string all = Run("Modeling.CreateDocument\n", "--feature", "AIM.MeshModeling.BeamMeshing", "--feature", "AIM.BeamGeometry", "--feature", "AIM.Modeling.FacetTools");

            Assert.Contains("editor: Start([MelmedexMeshingIntegration, AIMEnableBeams], ", alone);
            // AIMEnableBeams comes from both beam features yet appears only once.
            Assert.Contains("editor: Start([AIMEnableBeams, AIMEnableFacets, MelmedexMeshingIntegration], ", all);
        }

        [Fact]
        public void BatchModeWarnsOnEveryApiCallAndNeverStartsTheEditor()
        {
            // -B alone is batch mode; with -I added the editor starts as usual and no warning is
            // printed.
            string batch = Run("Modeling.CreateDocument\nunits NMM\n", "-B", "--feature", "AIM.Modeling.InitializeOnStartup");
            string interactive = Run("Modeling.CreateDocument\n", "-B", "-I");

            Assert.DoesNotContain("editor: Start(", batch);
            Assert.DoesNotContain("editor: SetAngleUnit", batch);
            Assert.DoesNotContain("editor: CreateEmptyDocument", batch);
            // The warning is printed, and the command still goes on to create document @1.
            Assert.Contains(BatchWarning + "\nDocument = @1", batch);
            Assert.Contains("editor: Start(", interactive);
            Assert.DoesNotContain(BatchWarning, interactive);
        }
    }
}
