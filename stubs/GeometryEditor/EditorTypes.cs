// Stand-in for the embedded geometry editor's document, window and result types: plain holders
// of the state FullEmbedding keeps and of the answers it computes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AnsModelManager.Adapter.Configuration.COM;
using Melmedex.Common.Interop.DSPartMgr;

namespace SpaceClaim
{
    public interface IDocument
    {
    }

    // An open document: its description (see SavedDocument.cs), the archive entries it was opened
    // with, its file and its script history.
    public class Document : IDocument
    {
        internal readonly DocumentDescription Model;
        internal readonly Dictionary<string, byte[]> Entries;
        internal readonly List<string> ScriptHistory = new List<string>();

        internal Document(int serial, DocumentDescription model, string filePath, Dictionary<string, byte[]> entries)
        {
            Serial = serial;
            Model = model;
            FilePath = filePath;
            Entries = entries;
        }

        public int Serial { get; }
        // The key names the file the document was last opened from or saved to.
        public string Key => FilePath == null ? $"Document{Serial}" : $"Document{Serial}@{FilePath}";
        public string DisplayName => Model.DisplayName;
        public string FilePath { get; internal set; }
        public IReadOnlyDictionary<string, double> Parameters => Model.Parameters;
        public IReadOnlyList<BodyDescription> Bodies => Model.Bodies;
        public IReadOnlyList<SolutionDescription> Solutions => Model.Solutions;
        public IReadOnlyList<string> Scripts => ScriptHistory;
        public bool Modified { get; internal set; }
        public int UndoSteps { get; internal set; }
        public int Synchronizations { get; internal set; }

        internal IEnumerable<FaceDescription> Faces => Model.Bodies.SelectMany(b => b.Faces);
        internal List<string> PartNames => Model.Bodies.Select(b => b.Name ?? "Body" + b.Id).ToList();

        public override string ToString() => Key;
    }

    public enum LengthType
    {
        Meters,
        Centimeters,
        Millimeters,
        Micrometers,
        Nanometers,
        Inches,
        Feet,
    }

    public enum AngularUnits
    {
        Radians,
        Degrees,
    }

    public static class IncubatorOptions
    {
        public const string AIMEnableBeamsText = "AIMEnableBeams";
        public const string AIMEnableFacetsText = "AIMEnableFacets";
        public const string AIMJournalingText = "AIMJournaling";
        public const string MelmedexMeshingIntegrationText = "MelmedexMeshingIntegration";
    }

    // What the editor asks of the application that embeds it.
    public interface IFullEmbeddingHost
    {
        string AimJournalFilename { get; set; }
        bool InsertScriptText(string filename, string script);
    }

    public class ResultMessage
    {
        public ResultMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class OpenFileResults
    {
        public IDocument Document { get; internal set; }
        public IEnumerable<ResultMessage> ErrorMessages { get; internal set; } = new List<ResultMessage>();
        public IEnumerable<ResultMessage> WarningMessages { get; internal set; } = new List<ResultMessage>();
        public IEnumerable<ResultMessage> InfoMessages { get; internal set; } = new List<ResultMessage>();
    }

    public class DrivenParameter
    {
        public DrivenParameter(string cadName, double valueInSI)
        {
            Name = cadName;
            Value = valueInSI;
        }

        public string Name { get; }
        public double Value { get; }

        public override string ToString() => Name + "=" + Value.ToString(CultureInfo.InvariantCulture);
    }

    public class DrivenParameterResult
    {
        public DrivenParameterResult(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class DrivenParameterUpdateStatus
    {
        public IEnumerable<DrivenParameterResult> Failures { get; internal set; }
        public IEnumerable<DrivenParameterResult> UnexpectedResults { get; internal set; }
        public IEnumerable<string> WarningMessages { get; internal set; }
    }

    public class SolutionSettings
    {
        public double SolverEndTime { get; internal set; }
    }

    // A body or face of a document; ReferenceId is its id in the document's description.
    public class TopologyReference
    {
        public TopologyReference(int referenceId)
        {
            ReferenceId = referenceId;
        }

        public int ReferenceId { get; }

        public override string ToString() => ReferenceId.ToString(CultureInfo.InvariantCulture);
    }

    // A rotation matrix, Arc = row r, column c.
    public class Matrix
    {
        public double A00 { get; internal set; }
        public double A01 { get; internal set; }
        public double A02 { get; internal set; }
        public double A10 { get; internal set; }
        public double A11 { get; internal set; }
        public double A12 { get; internal set; }
        public double A20 { get; internal set; }
        public double A21 { get; internal set; }
        public double A22 { get; internal set; }
    }

    // The transfer configuration and part manager of a document: the document's parts (its bodies'
    // names) when they were asked for.
    public class TransferConfiguration : global::MelmedexModelingInterfaces.IMelmedexNativeConfiguration, IAnsConfigurationCOM
    {
        internal TransferConfiguration(Document document)
        {
            DocumentKey = document.Key;
            Parts = document.PartNames;
        }

        public string DocumentKey { get; }
        public IReadOnlyList<string> Parts { get; }
        public IAnsConfigurationCOM RawConfiguration => this;

        public override string ToString() => $"configuration of {DocumentKey}: {string.Join(", ", Parts)}";
    }

    public class TransferPartManager : IPmPartMgr
    {
        internal TransferPartManager(Document document)
        {
            DocumentKey = document.Key;
            Parts = document.PartNames;
        }

        public string DocumentKey { get; }
        public IReadOnlyList<string> Parts { get; }

        public override string ToString() => $"part manager of {DocumentKey}: {string.Join(", ", Parts)}";
    }
}

namespace SpaceClaim.UserInterface
{
    public interface IHostWindow
    {
        IDocument Document { get; }
    }

    // A window of the editor: a document's window, or the editor's frame (no document) that
    // DetachAll hands out. Parent, position, size, flags and visibility are as last set.
    public class Window : IHostWindow
    {
        internal Window(IntPtr handle, IDocument document)
        {
            Handle = handle;
            Document = document;
        }

        public IntPtr Handle { get; }
        public IDocument Document { get; }
        public IntPtr Parent { get; internal set; }
        public int X { get; internal set; }
        public int Y { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        public uint Flags { get; internal set; }
        public bool Visible { get; internal set; }
        public bool Detached { get; internal set; }

        public override string ToString() => "window 0x" + Handle.ToString("x");
    }
}
