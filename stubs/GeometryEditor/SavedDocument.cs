// Stand-in for the geometry editor's document file: a saved document is a zip archive whose
// entry "document.json" describes the document; every other entry is carried through unchanged.
//
// document.json (System.Text.Json, property names as below, enum values as text):
// {
//   "DisplayName": "Bracket",
//   "Parameters": { "Length": 0.025 },                        // name -> value in SI
//   "Bodies": [ { "Id": 1, "Name": "Plate",
//                 "Faces": [ { "Id": 11, "Label": "Top", "Centroid": [0, 0, 0.01], "Normal": [0, 0, 1] } ] } ],
//   "Solutions": [ { "Id": 1, "EndTime": 10.0, "Domain": [1], "Enclosure": "ValidationFailure" } ]
// }
// Body and face ids are unique in the document; they are the topology references' ReferenceId
// and the part and surface ids of the results database (-1 there: all parts / all surfaces).
// A solution's EndTime defaults to double.MaxValue (no end time); Domain lists body ids;
// Enclosure is absent or one of FullEmbedding.CreateEnclosureResult.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SpaceClaim
{
    public class DocumentDescription
    {
        public string DisplayName { get; set; }
        public Dictionary<string, double> Parameters { get; set; } = new Dictionary<string, double>();
        public List<BodyDescription> Bodies { get; set; } = new List<BodyDescription>();
        public List<SolutionDescription> Solutions { get; set; } = new List<SolutionDescription>();
    }

    public class BodyDescription
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<FaceDescription> Faces { get; set; } = new List<FaceDescription>();
    }

    public class FaceDescription
    {
        public int Id { get; set; }
        public string Label { get; set; }
        public double[] Centroid { get; set; } = new double[3];
        public double[] Normal { get; set; } = new double[3];
    }

    public class SolutionDescription
    {
        public uint Id { get; set; }
        public double EndTime { get; set; } = double.MaxValue;
        public List<int> Domain { get; set; } = new List<int>();
        public FullEmbedding.CreateEnclosureResult? Enclosure { get; set; }
    }

    public static class SavedDocument
    {
        public const string EntryName = "document.json";

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() },
        };

        public static void Write(string path, DocumentDescription description, IDictionary<string, byte[]> extraEntries = null)
        {
            using (var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                using (var stream = archive.CreateEntry(EntryName).Open())
                {
                    JsonSerializer.Serialize(stream, description, Options);
                }
                foreach (var entry in extraEntries ?? new Dictionary<string, byte[]>())
                {
                    if (entry.Key == EntryName)
                    {
                        continue;
                    }
                    using (var stream = archive.CreateEntry(entry.Key).Open())
                    {
                        stream.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
            }
        }

        // Throws when the file is missing, not a zip archive or has no readable description.
        public static DocumentDescription Read(string path, out Dictionary<string, byte[]> extraEntries)
        {
            DocumentDescription description = null;
            extraEntries = new Dictionary<string, byte[]>();
            using (var archive = ZipFile.OpenRead(path))
            {
                foreach (var entry in archive.Entries)
                {
                    using (var stream = entry.Open())
                    {
                        if (entry.FullName == EntryName)
                        {
                            description = JsonSerializer.Deserialize<DocumentDescription>(stream, Options);
                            continue;
                        }
                        var bytes = new MemoryStream();
                        stream.CopyTo(bytes);
                        extraEntries[entry.FullName] = bytes.ToArray();
                    }
                }
            }
            if (description == null)
            {
                throw new InvalidDataException($"no {EntryName} entry");
            }
            return description;
        }
    }
}
