// Stand-in for the simulation services' physics transfer objects: what an import of solver
// definitions adds to a modeling anchor's output model (solutions, boundaries, materials).
using System.Collections.Generic;
using Melmedex.Study.Core.Common.Referencing;

namespace Melmedex.Study.Core.Common
{
    public enum CalculationType
    {
        Static,
        Modal,
        Steady,
        Transient,
    }

    [System.Flags]
    public enum PhysicsType
    {
        Unknown = 0,
        Mechanical = 1,
        Electric = 2,
        Fluid = 4,
        Thermal = 8,
    }

    public enum PhysicsParent
    {
        BoundaryDomain,
        Region,
    }

    // One solution of the imported definitions.
    public class IndividualPhysicsData
    {
        public string SolutionName { get; set; }
        public double SolutionEndTime { get; set; }
        public CalculationType CalculationType { get; set; }
        public PhysicsType PhysicsType { get; set; }
        public LocationSet PhysicsRegionLocation { get; set; }
        public string EnclosureError { get; set; }
        public ICollection<BoundaryDTO> Boundaries { get; } = new List<BoundaryDTO>();
        public List<MaterialAssignmentDTO> MaterialAssignments { get; set; } = new List<MaterialAssignmentDTO>();
    }

    public class BoundaryDTO
    {
        public string TypeName { get; set; }
        public string DisplayText { get; set; }
        public PhysicsParent Parent { get; set; }
        public LocationSet Location { get; set; }
        public string LocationExpression { get; set; }
        public bool AttemptToFindExisting { get; set; }
        public IDictionary<string, object> PropertyValues { get; } = new Dictionary<string, object>();
    }

    public class MaterialAssignmentDTO
    {
        public string MaterialName { get; set; }
        public LocationSet Location { get; set; }
    }

    public class MaterialDTO
    {
        public string MaterialName { get; set; }
        public string State { get; set; }
        public string ThermalExpansionCoeff { get; set; }
        public List<MaterialCreateContentDTO> CreateContentList { get; set; } = new List<MaterialCreateContentDTO>();
        public List<MaterialSetPropertyDTO> SetPropertyList { get; } = new List<MaterialSetPropertyDTO>();
    }

    public class MaterialCreateContentDTO
    {
        public string Model { get; set; }
        public string Definition { get; set; }
        public string Behavior { get; set; }
        public string State { get; set; }
    }

    public class MaterialSetPropertyDTO
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }
}
