// Stand-in for the embedded geometry editor's entry point: documents, windows, units and the live
// transfer, held in memory; each call is printed as one line to Log ("editor: Name(args)").
// Length-unit rule: a change is refused when a body of an open document would measure more than
// 1e8 of the new unit (a body's size = the diagonal of the box around its face centroids).
// Documents and windows: one window per document; a new or opened document's window becomes the
// active window; closing a document's window closes the document. Stop closes everything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using SpaceClaim.SpecialResultsFoundation;
using SpaceClaim.UserInterface;

namespace SpaceClaim
{
    public static class FullEmbedding
    {
        public enum Mode
        {
            Model,
            Design,
        }

        public enum CreateEnclosureResult
        {
            Success,
            CriteriaFailure,
            ValidationFailure,
            UnexpectedResults,
        }

        const double MaxSizeInUnits = 1e8;

        static readonly List<Document> _documents = new List<Document>();
        static readonly List<Window> _windows = new List<Window>();
        static List<string> _incubators = new List<string>();
        static IFullEmbeddingHost _host;
        static Window _frame;
        static Window _active;
        static Document _transferDocument;
        static int _serial;
        static long _nextHandle = 0x1000;
        static bool _showScriptEditor;

        public static TextWriter Log { get; set; } = Console.Out;

        public static event EventHandler ReturnToAim;
        public static event EventHandler GeometryModelChanged;

        #region State views

        public static bool IsStarted { get; private set; }
        public static IReadOnlyList<string> Incubators => _incubators;
        public static bool BeamsInAssembly { get; private set; }
        public static IReadOnlyList<Document> Documents => _documents;
        public static IReadOnlyList<Window> Windows => _windows;
        public static Window FrameWindow => _frame;
        public static Document ActiveDocument => _active?.Document as Document;
        public static string ActiveDocumentKey => ActiveDocument?.Key;
        public static Mode CurrentMode { get; private set; } = Mode.Design;
        public static LengthType LengthUnit { get; private set; } = LengthType.Meters;
        public static AngularUnits AngleUnit { get; private set; } = AngularUnits.Radians;
        public static int Precision { get; private set; }
        public static Color BackgroundColor { get; private set; }
        public static string Locale { get; private set; }
        public static int IdleCount { get; private set; }
        public static int CompletedLiveTransfers { get; private set; }

        #endregion

        #region Session

        public static bool ShowScriptEditor
        {
            get => _showScriptEditor;
            set
            {
                Call(nameof(ShowScriptEditor), value);
                _showScriptEditor = value;
            }
        }

        public static bool EmbeddedWindowVisible
        {
            get => _frame != null && _frame.Visible;
            set
            {
                Call(nameof(EmbeddedWindowVisible), value);
                if (_frame != null)
                {
                    _frame.Visible = value;
                }
            }
        }

        // With the journaling incubator, a host without a journal file is given one in the temp folder.
        public static void Start(List<string> incubators, IFullEmbeddingHost host, bool beamsInAssembly)
        {
            Call(nameof(Start), incubators, host, beamsInAssembly);
            _incubators = new List<string>(incubators);
            _host = host;
            BeamsInAssembly = beamsInAssembly;
            IsStarted = true;
            _windows.Remove(_frame);
            _frame = NewWindow(null);
            if (host != null && JournalingOn && string.IsNullOrEmpty(host.AimJournalFilename))
            {
                host.AimJournalFilename = Path.Combine(Path.GetTempPath(), $"ModelingJournal{Environment.ProcessId}.py");
            }
        }

        public static void Stop()
        {
            Call(nameof(Stop));
            IsStarted = false;
            _host = null;
            _documents.Clear();
            _windows.Clear();
            _frame = _active = null;
            _transferDocument = null;
        }

        // True when no open document has changes that were not saved.
        public static bool OkToClose()
        {
            Call(nameof(OkToClose));
            return !_documents.Any(d => d.Modified);
        }

        public static void SetLocale(string locale)
        {
            Call(nameof(SetLocale), locale);
            Locale = locale;
        }

        public static void RaiseIdle()
        {
            Call(nameof(RaiseIdle));
            IdleCount++;
        }

        public static void PurgeUndoStack()
        {
            Call(nameof(PurgeUndoStack));
            _documents.ForEach(d => d.UndoSteps = 0);
        }

        // The editor's own "return" action.
        public static void RaiseReturnToAim()
        {
            Call(nameof(RaiseReturnToAim));
            ReturnToAim?.Invoke(null, EventArgs.Empty);
        }

        #endregion

        #region Units and appearance

        public static bool IsValidLengthUnitChange(LengthType unit)
        {
            Call(nameof(IsValidLengthUnitChange), unit);
            double metres = MetresPer(unit);
            return _documents.SelectMany(d => d.Bodies).All(b => Size(b) / metres <= MaxSizeInUnits);
        }

        public static void SetLengthUnit(LengthType unit)
        {
            Call(nameof(SetLengthUnit), unit);
            LengthUnit = unit;
        }

        public static void SetAngleUnit(AngularUnits unit)
        {
            Call(nameof(SetAngleUnit), unit);
            AngleUnit = unit;
        }

        public static void SetPrecision(int significantDigits)
        {
            Call(nameof(SetPrecision), significantDigits);
            Precision = significantDigits;
        }

        public static void SetBackGroundColor(Color color)
        {
            Call(nameof(SetBackGroundColor), color);
            BackgroundColor = color;
        }

        static double MetresPer(LengthType unit)
        {
            switch (unit)
            {
                case LengthType.Centimeters: return 0.01;
                case LengthType.Millimeters: return 1e-3;
                case LengthType.Micrometers: return 1e-6;
                case LengthType.Nanometers: return 1e-9;
                case LengthType.Inches: return 0.0254;
                case LengthType.Feet: return 0.3048;
                default: return 1;
            }
        }

        static double Size(BodyDescription body)
        {
            if (body.Faces.Count == 0)
            {
                return 0;
            }
            double sum = 0;
            for (int i = 0; i < 3; i++)
            {
                double extent = body.Faces.Max(f => f.Centroid[i]) - body.Faces.Min(f => f.Centroid[i]);
                sum += extent * extent;
            }
            return Math.Sqrt(sum);
        }

        #endregion

        #region Documents and windows

        public static IDocument CreateEmptyDocument()
        {
            Call(nameof(CreateEmptyDocument));
            var document = new Document(++_serial, new DocumentDescription(), null, new Dictionary<string, byte[]>());
            document.Model.DisplayName = "Document" + document.Serial;
            return AddDocument(document);
        }

        public static OpenFileResults OpenFile(string path)
        {
            Call(nameof(OpenFile), path);
            var results = new OpenFileResults();
            try
            {
                var model = SavedDocument.Read(path, out var entries);
                model.DisplayName ??= Path.GetFileNameWithoutExtension(path);
                results.Document = AddDocument(new Document(++_serial, model, path, entries));
            }
            catch (Exception e)
            {
                results.ErrorMessages = new List<ResultMessage> { new ResultMessage($"Could not open {path}: {e.Message}") };
            }
            return results;
        }

        public static void SaveFile(string path)
        {
            Call(nameof(SaveFile), path);
            var document = ActiveDocument;
            if (document == null)
            {
                return;
            }
            SavedDocument.Write(path, document.Model, document.Entries);
            document.FilePath = path;
            document.Modified = false;
        }

        public static void SaveFileCopy(IDocument doc, string path)
        {
            Call(nameof(SaveFileCopy), doc, path);
            var document = (Document)doc;
            SavedDocument.Write(path, document.Model, document.Entries);
        }

        public static string GetUniqueDocumentKey(IDocument doc)
        {
            Call(nameof(GetUniqueDocumentKey), doc);
            return ((Document)doc).Key;
        }

        public static void SetDocumentDisplayName(IDocument doc, string name)
        {
            Call(nameof(SetDocumentDisplayName), doc, name);
            ((Document)doc).Model.DisplayName = name;
        }

        public static void ForceModelSynchronization(IDocument doc)
        {
            Call(nameof(ForceModelSynchronization), doc);
            ((Document)doc).Synchronizations++;
        }

        public static void SetMode(Mode mode)
        {
            Call(nameof(SetMode), mode);
            CurrentMode = mode;
        }

        public static Window ActiveWindow
        {
            get
            {
                Call(nameof(ActiveWindow));
                return _active;
            }
        }

        public static IEnumerable<Window> GetWindowsForDocument(IDocument doc)
        {
            Call(nameof(GetWindowsForDocument), doc);
            return _windows.Where(w => w.Document != null && w.Document == doc).ToList();
        }

        public static void ShowWindow(Window window, bool show)
        {
            Call(nameof(ShowWindow), window, show);
            window.Visible = show;
            if (show)
            {
                _active = window;
            }
        }

        public static void CloseWindow(Window window)
        {
            Call(nameof(CloseWindow), window);
            _windows.Remove(window);
            if (_active == window)
            {
                _active = null;
            }
            if (window.Document is Document document && !_windows.Any(w => w.Document == document))
            {
                _documents.Remove(document);
            }
        }

        // Hands out the editor's frame window for embedding; zero before Start.
        public static IntPtr DetachAll(bool flag)
        {
            Call(nameof(DetachAll), flag);
            if (_frame == null)
            {
                return IntPtr.Zero;
            }
            _frame.Detached = flag;
            return _frame.Handle;
        }

        static Document AddDocument(Document document)
        {
            _documents.Add(document);
            _active = NewWindow(document);
            return document;
        }

        static Window NewWindow(IDocument document)
        {
            var window = new Window(new IntPtr(_nextHandle), document) { Visible = true };
            _nextHandle += 0x10;
            _windows.Add(window);
            return window;
        }

        #endregion

        #region Model changes

        // Runs against the active document: recorded in its history, a change of its model.
        public static bool ExecuteScript(string script)
        {
            Call(nameof(ExecuteScript), script);
            var document = ActiveDocument;
            if (document == null || string.IsNullOrWhiteSpace(script))
            {
                return false;
            }
            // The script is never run: any non-blank text counts as success and as one change of
            // the model, while the editor would execute it and could fail.
            document.ScriptHistory.Add(script);
            if (JournalingOn && _host != null)
            {
                _host.InsertScriptText(_host.AimJournalFilename, script);
            }
            ModelChanged(document);
            return true;
        }

        // Sets the parameters the document has; the others are failures.
        public static DrivenParameterUpdateStatus UpdateParameters(IDocument doc, List<DrivenParameter> parameters)
        {
            Call(nameof(UpdateParameters), doc, parameters);
            var document = (Document)doc;
            var failures = new List<DrivenParameterResult>();
            bool changed = false;
            foreach (var parameter in parameters)
            {
                if (!document.Model.Parameters.TryGetValue(parameter.Name, out double value))
                {
                    failures.Add(new DrivenParameterResult(parameter.Name));
                }
                else if (value != parameter.Value)
                {
                    document.Model.Parameters[parameter.Name] = parameter.Value;
                    changed = true;
                }
            }
            if (changed)
            {
                ModelChanged(document);
            }
            return new DrivenParameterUpdateStatus
            {
                Failures = failures,
                UnexpectedResults = new List<DrivenParameterResult>(),
                WarningMessages = new List<string>(),
            };
        }

        static bool JournalingOn => _incubators.Contains(IncubatorOptions.AIMJournalingText);

        static void ModelChanged(Document document)
        {
            document.Modified = true;
            document.UndoSteps++;
            GeometryModelChanged?.Invoke(document, EventArgs.Empty);
        }

        #endregion

        #region Transfer

        public static bool HasValidModelData(IDocument doc)
        {
            Call(nameof(HasValidModelData), doc);
            return ((Document)doc).Bodies.Count > 0;
        }

        public static global::MelmedexModelingInterfaces.IMelmedexNativeConfiguration GetTransferConfiguration(Document doc)
        {
            Call(nameof(GetTransferConfiguration), doc);
            return new TransferConfiguration(doc);
        }

        public static Melmedex.Common.Interop.DSPartMgr.IPmPartMgr GetTransferPartManager(Document doc)
        {
            Call(nameof(GetTransferPartManager), doc);
            return new TransferPartManager(doc);
        }

        // The faces whose label is one of the monikers, in the monikers' order.
        public static IEnumerable<TopologyReference> GetTopologyReferencesFromMonikerStrings(IDocument doc, IEnumerable<string> monikers)
        {
            var labels = monikers.ToList();
            Call(nameof(GetTopologyReferencesFromMonikerStrings), doc, labels);
            var faces = ((Document)doc).Faces.ToList();
            return labels.SelectMany(l => faces.Where(f => f.Label == l)).Select(f => new TopologyReference(f.Id)).ToList();
        }

        // A live transfer reads one document's solutions until CompleteLiveTransfer.
        public static SolutionSettings GetSolutionSettings(IDocument doc, uint solutionId)
        {
            Call(nameof(GetSolutionSettings), doc, solutionId);
            return new SolutionSettings { SolverEndTime = Solution(doc, solutionId)?.EndTime ?? double.MaxValue };
        }

        public static IEnumerable<TopologyReference> GetRhSolutionDomain(IDocument doc, uint solutionId)
        {
            Call(nameof(GetRhSolutionDomain), doc, solutionId);
            var domain = Solution(doc, solutionId)?.Domain ?? new List<int>();
            return ((Document)doc).Bodies.Where(b => domain.Contains(b.Id)).Select(b => new TopologyReference(b.Id)).ToList();
        }

        public static IDictionary<uint, CreateEnclosureResult> EnclosureCreationResults
        {
            get
            {
                Call(nameof(EnclosureCreationResults));
                return (_transferDocument?.Solutions ?? new List<SolutionDescription>())
                    .Where(s => s.Enclosure != null)
                    .ToDictionary(s => s.Id, s => s.Enclosure.Value);
            }
        }

        // Global: every body; part: that body; surface: that face of that body (All: any).
        public static IEnumerable<TopologyReference> GetTopologyReferencesFromRhLocations(IDocument doc, List<IApolloLocation> locations, uint solutionId)
        {
            Call(nameof(GetTopologyReferencesFromRhLocations), doc, locations, solutionId);
            var references = new List<TopologyReference>();
            foreach (var body in ((Document)doc).Bodies)
            {
                if (locations.Any(l => l is ApolloGlobalLocationWrapper || l is ApolloPartLocationWrapper p && Is(p.PartId, body.Id)))
                {
                    references.Add(new TopologyReference(body.Id));
                }
                var surfaces = locations.OfType<ApolloSurfaceLocationWrapper>().Where(s => Is(s.PartId, body.Id)).ToList();
                references.AddRange(body.Faces.Where(f => surfaces.Any(s => Is(s.SurfaceId, f.Id))).Select(f => new TopologyReference(f.Id)));
            }
            return references;
        }

        static bool Is(int locationId, int id) => locationId == ApolloPartLocationWrapper.All || locationId == id;

        public static void CompleteLiveTransfer()
        {
            Call(nameof(CompleteLiveTransfer));
            _transferDocument = null;
            CompletedLiveTransfers++;
        }

        // The rotation matrix of the quaternion w + xi + yj + zk (normalised first).
        public static Matrix QuatToMatrix(ApolloSolutionDefinitionManaged.Quaternion q)
        {
            Call(nameof(QuatToMatrix), q.W, q.X, q.Y, q.Z);
            double n = q.W * q.W + q.X * q.X + q.Y * q.Y + q.Z * q.Z;
            double s = n > 0 ? 2 / n : 0;
            return new Matrix
            {
                A00 = 1 - s * (q.Y * q.Y + q.Z * q.Z),
                A01 = s * (q.X * q.Y - q.W * q.Z),
                A02 = s * (q.X * q.Z + q.W * q.Y),
                A10 = s * (q.X * q.Y + q.W * q.Z),
                A11 = 1 - s * (q.X * q.X + q.Z * q.Z),
                A12 = s * (q.Y * q.Z - q.W * q.X),
                A20 = s * (q.X * q.Z - q.W * q.Y),
                A21 = s * (q.Y * q.Z + q.W * q.X),
                A22 = 1 - s * (q.X * q.X + q.Y * q.Y),
            };
        }

        static SolutionDescription Solution(IDocument doc, uint solutionId)
        {
            _transferDocument = (Document)doc;
            return _transferDocument.Solutions.FirstOrDefault(s => s.Id == solutionId);
        }

        #endregion

        #region Call log

        internal static void Call(string name, params object[] args)
        {
            Log.WriteLine("editor: " + name + "(" + string.Join(", ", args.Select(Text)) + ")");
        }

        static string Text(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string text: return text;
                case IntPtr handle: return "0x" + handle.ToString("x");
                case Color color: return $"({color.R}, {color.G}, {color.B})";
                case IFormattable formattable: return formattable.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable items: return "[" + string.Join(", ", items.Cast<object>().Select(Text)) + "]";
                default: return value.ToString();
            }
        }

        #endregion
    }
}
