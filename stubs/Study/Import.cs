// Stand-in for the simulation services' geometry import: the import source of a modeling anchor
// (file, geometry dimensions, whether what it generated is up to date) and the parameter status.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmedex.Core.Units;
using Melmedex.Study.Core.Common.Geometry;
using Melmedex.Study.Core.State;

namespace Melmedex.Study.Core.State
{
    public enum GeneratedDataState
    {
        OutOfDate,
        Consistent,
    }

    // Whether the data generated from an import source follows its last changes; becoming
    // Consistent forgets the changes.
    public class GeneratedDataInfo
    {
        private GeneratedDataState _state = GeneratedDataState.Consistent;
        private readonly HashSet<string> _changes = new HashSet<string>();

        public GeneratedDataState GeneratedDataState
        {
            get => _state;
            set
            {
                _state = value;
                if (value == GeneratedDataState.Consistent)
                {
                    _changes.Clear();
                }
            }
        }

        // Names of the import source's properties changed since the data was last consistent.
        public IReadOnlyCollection<string> PendingChanges => _changes;

        internal void MarkChanged(string property)
        {
            _changes.Add(property);
            _state = GeneratedDataState.OutOfDate;
        }
    }
}

namespace Melmedex.Study.Core.Common.Geometry
{
    // A driving dimension of the imported geometry: the CAD parameter's name and its value.
    public class GeometryDimension
    {
        // unitType is the quantity name the units service converts by ("Length", "Angle").
        public GeometryDimension(string cadName, Quantity value, string unitType)
        {
            CadName = cadName;
            Value = value;
            UnitType = unitType;
        }

        public string CadName { get; }
        public Quantity Value { get; }
        public string UnitType { get; }

        public override string ToString()
        {
            return $"{CadName}={Value}";
        }
    }
}

namespace Melmedex.Study.Core.Common.Import
{
    public class ModelingImportSource
    {
        private const string DimensionsChange = "GeometryDimensions";
        private readonly List<GeometryDimension> _dimensions = new List<GeometryDimension>();
        private string _filePath;

        public string FilePath
        {
            get => _filePath;
            internal set
            {
                _filePath = value;
                GeneratedDataInfo.MarkChanged(nameof(FilePath));
            }
        }

        public IReadOnlyList<GeometryDimension> GeometryDimensions => _dimensions;

        public GeneratedDataInfo GeneratedDataInfo { get; } = new GeneratedDataInfo();

        public bool HasPendingChanges => GeneratedDataInfo.GeneratedDataState != GeneratedDataState.Consistent;

        public bool HasPendingChangesExceptFilePathChange =>
            HasPendingChanges && GeneratedDataInfo.PendingChanges.Any(change => change != nameof(FilePath));

        public IEnumerable<GeometryDimension> GetGeometryDimensions()
        {
            return _dimensions.ToList();
        }

        // Replaces the dimension of the same CAD name, if any.
        internal void SetGeometryDimension(GeometryDimension dimension)
        {
            _dimensions.RemoveAll(d => d.CadName == dimension.CadName);
            _dimensions.Add(dimension);
            GeneratedDataInfo.MarkChanged(DimensionsChange);
        }
    }

    // What a parameter update reports: the parameters the geometry lacks (failures), those it
    // did not take as given (unexpected results) and warnings; all empty when it went cleanly.
    public class ModelingParameterUpdateStatus
    {
        public ModelingParameterUpdateStatus()
            : this(null, null, null)
        {
        }

        public ModelingParameterUpdateStatus(IEnumerable<string> failures, IEnumerable<string> unexpectedResults, IEnumerable<string> warnings)
        {
            Failures = (failures ?? Enumerable.Empty<string>()).ToList();
            UnexpectedResults = (unexpectedResults ?? Enumerable.Empty<string>()).ToList();
            Warnings = (warnings ?? Enumerable.Empty<string>()).ToList();
        }

        public IReadOnlyList<string> Failures { get; }
        public IReadOnlyList<string> UnexpectedResults { get; }
        public IReadOnlyList<string> Warnings { get; }
        public bool Succeeded => Failures.Count + UnexpectedResults.Count + Warnings.Count == 0;

        public override string ToString()
        {
            return Succeeded
                ? "Succeeded"
                : string.Format(CultureInfo.InvariantCulture, "Failures: [{0}]; UnexpectedResults: [{1}]; Warnings: [{2}]",
                    string.Join(", ", Failures), string.Join(", ", UnexpectedResults), string.Join(", ", Warnings));
        }
    }
}
