/*
 * Builds saved documents for the tests to open. TwoBodies describes a two-body part with one
 * length parameter. Write saves any description to a temp path through SavedDocument.Write and
 * returns that path for commands such as task or Modeling.OpenDocument. WithResults first zips a
 * solution definition and a materials file in memory, then hands the archive bytes to Write as one
 * extra named entry.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using SpaceClaim;

namespace Tests
{
    /// <summary>Saved documents made for a run, in the editor stand-in's file format.</summary>
    internal static class Fixtures
    {
        /// <summary>Bodies 1 (faces 11 "Top", 12 "Bottom") and 2 (faces 21 "Inlet", 22 "Outlet"); parameter Length = 0.02 m.</summary>
        public static DocumentDescription TwoBodies()
        {
            var description = new DocumentDescription { DisplayName = "Bracket" };
            description.Parameters["Length"] = 0.02;
            description.Bodies.Add(Body(1, "Plate", Face(11, "Top", 0, 0, 1), Face(12, "Bottom", 0, 0, -1)));
            description.Bodies.Add(Body(2, "Pipe", Face(21, "Inlet", -1, 0, 0), Face(22, "Outlet", 1, 0, 0)));
            return description;
        }

        public static string Write(DocumentDescription description, string name = "part.scdoc", IDictionary<string, byte[]> entries = null)
        {
            // The entries dictionary is passed through unchanged. It is null unless a caller such
            // as WithResults supplies extra entries.
            string path = ExampleRun.TempPath(name);
            SavedDocument.Write(path, description, entries);
            return path;
        }

        /// <summary>A saved document carrying a results database with the two files given.</summary>
        public static string WithResults(DocumentDescription description, string solutionDefinition, string materials)
        {
            using var database = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives disposal of the archive. The inner
            // using must end before ToArray, because disposing the archive is what writes the
            // zip's central directory into the stream.
            using (var zip = new ZipArchive(database, ZipArchiveMode.Create, true))
            {
                Add(zip, "SolutionDefinition.db", solutionDefinition);
                Add(zip, "SolutionMaterials.xml", materials);
            }
            // The zipped results go into the saved document under this entry path; both files live
            // inside that one archive.
            return Write(description, "physics.scdoc", new Dictionary<string, byte[]> { ["SpaceClaim/SpecialResults/database.rh"] = database.ToArray() });
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            // In Create mode only one entry may be open at a time. Disposing the writer flushes
            // the text and closes the entry before the next CreateEntry call.
            using var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.UTF8);
            writer.Write(text);
        }

        private static BodyDescription Body(int id, string name, params FaceDescription[] faces)
        {
            var body = new BodyDescription { Id = id, Name = name };
            body.Faces.AddRange(faces);
            return body;
        }

        private static FaceDescription Face(int id, string label, double nx, double ny, double nz)
        {
            // The centroid is the normal scaled by 0.01. For example, Face(21, "Inlet", -1, 0, 0)
            // gets centroid (-0.01, 0, 0) and normal (-1, 0, 0).
            return new FaceDescription { Id = id, Label = label, Centroid = new[] { nx * 0.01, ny * 0.01, nz * 0.01 }, Normal = new[] { nx, ny, nz } };
        }
    }
}
