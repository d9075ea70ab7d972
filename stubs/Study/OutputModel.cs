// Stand-in for the simulation services' output model of a modeling anchor: its entities (bodies
// and faces, with model ids) filled from the editor document's topology when synchronised, the
// map from editor reference ids to model ids, location sets of model ids and their set algebra.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmedex.Core.DataModel;
using Melmedex.Libraries.MathObjects;
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Referencing;
using Melmedex.Study.Core.ExtensionMethods;
using Melmedex.Study.Core.OutputModels;
using Melmedex.Study.Core.ReferenceManager.Contracts;
using Melmedex.Study.Services.Controls.Modeling;
using SpaceClaim;
using Anchor = Melmedex.Study.Services.Controls.Modeling.Modeling;

namespace Melmedex.Libraries.MathObjects
{
    public class Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }

        // Scales to length 1; a zero vector stays as it is.
        public void Normalize()
        {
            double length = Math.Sqrt(X * X + Y * Y + Z * Z);
            if (length > 0)
            {
                X /= length;
                Y /= length;
                Z /= length;
            }
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }
}

namespace Melmedex.Study.Core.ReferenceManager.Contracts
{
    public enum RecursionLevel
    {
        Self,           // the entities themselves
        EntityAndSelf,  // also the entities they contain (a body's faces)
    }

    public interface IWrapTopologicalReference
    {
    }

    public interface IWrapGeometryReference
    {
    }
}

namespace Melmedex.Study.Core.OutputModels
{
    public class OutputModel
    {
        private readonly List<LocationReference> _entities = new List<LocationReference>();
        private Dictionary<ulong, LocationReference> _byId;

        internal OutputModel()
        {
        }

        // Bodies, each followed by its faces.
        public IReadOnlyList<LocationReference> Entities => _entities;
        public PhysicsOutput PhysicsOutput { get; } = new PhysicsOutput();
        internal ModelReferenceManager ReferenceManager { get; } = new ModelReferenceManager();
        // The topology last synchronised into the model.
        internal CachedReferenceCollection Cached { get; set; }

        public ModelConfiguration GetConfiguration()
        {
            return new ModelConfiguration();
        }

        public ModelReferenceManager GetReferenceManager()
        {
            return ReferenceManager;
        }

        internal LocationReference Find(ulong id)
        {
            _byId ??= _entities.ToDictionary(e => e.Id);
            return _byId.TryGetValue(id, out var entity) ? entity : null;
        }

        internal IEnumerable<LocationReference> Children(LocationReference entity)
        {
            return _entities.Where(e => e.Body == entity);
        }

        internal void ClearEntitiesCache()
        {
            _byId = null;
        }

        internal void ClearCache()
        {
            _byId = null;
            Cached = null;
        }

        internal void Load(CachedReferenceCollection topology, ModelReferenceManager references)
        {
            _entities.Clear();
            foreach (var body in topology.Bodies)
            {
                var centroid = body.Faces.Count == 0
                    ? new Vector3D(0, 0, 0)
                    : new Vector3D(body.Faces.Average(f => f.Centroid[0]), body.Faces.Average(f => f.Centroid[1]), body.Faces.Average(f => f.Centroid[2]));
                var bodyEntity = new LocationReference(references.GetOrAssign(body.Id), body.Name, null, centroid);
                _entities.Add(bodyEntity);
                foreach (var face in body.Faces)
                {
                    _entities.Add(new FaceReference(references.GetOrAssign(face.Id), face.Label, bodyEntity, Vector(face.Centroid), Vector(face.Normal)));
                }
            }
            _byId = null;
        }

        private static Vector3D Vector(double[] xyz)
        {
            return new Vector3D(xyz[0], xyz[1], xyz[2]);
        }
    }

    // A body (Body null) or a face of the output model; as a body it is also a component.
    public class LocationReference : IWrapTopologicalReference
    {
        internal LocationReference(ulong id, string name, LocationReference body, Vector3D centroid)
        {
            Id = id;
            Name = name;
            Body = body;
            Centroid = centroid;
        }

        public ulong Id { get; }
        public string Name { get; }
        public bool IsFace => Body != null;
        public ulong? BodyId => Body?.Id;
        internal LocationReference Body { get; }
        internal Vector3D Centroid { get; }

        public override string ToString()
        {
            return (IsFace ? "face " : "body ") + Id + " " + Name;
        }
    }

    public class FaceReference : LocationReference, IWrapGeometryReference
    {
        internal FaceReference(ulong id, string label, LocationReference body, Vector3D centroid, Vector3D normal)
            : base(id, label, body, centroid)
        {
            Normal = normal;
        }

        internal Vector3D Normal { get; }
    }

    public class PhysicsOutput
    {
        public string TempDirectory { get; set; }
        public List<IndividualPhysicsData> PhysicsData { get; } = new List<IndividualPhysicsData>();
        public List<MaterialDTO> MaterialDefinitions { get; } = new List<MaterialDTO>();
    }

    public class ModelConfiguration
    {
        public TopologyQuery ModelTopologyQuery { get; } = new TopologyQuery();
    }

    public class TopologyQuery
    {
        public Vector3D GetCentroid(IWrapTopologicalReference reference)
        {
            var c = ((LocationReference)reference).Centroid;
            return new Vector3D(c.X, c.Y, c.Z);
        }

        // Faces are planar here: the normal is the same at every point.
        public Vector3D GetNormalForFace(IWrapGeometryReference face, Vector3D at)
        {
            var n = ((FaceReference)face).Normal;
            return new Vector3D(n.X, n.Y, n.Z);
        }
    }

    // The anchor's persisted map from editor reference ids to model ids (ids from 1, never reused).
    public class ModelReferenceManager
    {
        private readonly Dictionary<int, ulong> _ids = new Dictionary<int, ulong>();

        internal bool TryGetId(int referenceId, out ulong id)
        {
            return _ids.TryGetValue(referenceId, out id);
        }

        internal ulong GetOrAssign(int referenceId)
        {
            if (!_ids.TryGetValue(referenceId, out ulong id))
            {
                _ids[referenceId] = id = (ulong)_ids.Count + 1;
            }
            return id;
        }
    }

    // A snapshot of an editor document's bodies and faces.
    public class CachedReferenceCollection
    {
        internal CachedReferenceCollection(IEnumerable<BodyDescription> bodies)
        {
            Bodies = bodies.ToList();
        }

        internal IReadOnlyList<BodyDescription> Bodies { get; }
    }

    public class ModelManagement
    {
        internal static readonly ModelManagement Instance = new ModelManagement();

        // Reads the topology of the anchor's document as the editor holds it (none when not open).
        public void SynchronizeWithModelingTask(Anchor modeling, out CachedReferenceCollection cached)
        {
            string key = modeling.DocumentReference.TryBind(out DocumentObject document) ? document.DocumentId : null;
            var editorDocument = FullEmbedding.Documents.FirstOrDefault(d => d.Key == key);
            cached = new CachedReferenceCollection(editorDocument?.Bodies ?? new List<BodyDescription>());
        }
    }
}

namespace Melmedex.Study.Core.Common.Geometry.ImportSynchronization
{
    public static class ModelSynchronizer
    {
        // Rebuilds the model's entities from the topology given, or (null) the one last
        // synchronised into it, numbered by the reference manager.
        public static void Synchronize(OutputModel model, CachedReferenceCollection topology, ModelReferenceManager references)
        {
            topology ??= model.Cached;
            if (topology != null)
            {
                model.Load(topology, references);
            }
        }
    }
}

namespace Melmedex.Study.Core.Common.Geometry
{
    public static class ModelManagementHelper
    {
        // The bodies the references are or belong to.
        public static IEnumerable<LocationReference> GetAllComponents(IEnumerable<LocationReference> references)
        {
            return references.Select(r => r.Body ?? r).Distinct().ToList();
        }
    }
}

namespace Melmedex.Study.Core.Common.Referencing
{
    // A set of model ids; equal sets are equal.
    public class LocationSet
    {
        private readonly SortedSet<ulong> _ids;

        internal LocationSet(IEnumerable<ulong> ids)
        {
            _ids = new SortedSet<ulong>(ids);
        }

        public static LocationSet Empty { get; } = new LocationSet(Array.Empty<ulong>());

        public IReadOnlyCollection<ulong> Ids => _ids;

        // The ids the model has; null when it has none of them.
        public static LocationSet CreateLocationSetFromReferenceList(List<ulong> ids, OutputModel model)
        {
            var known = ids.Where(id => model.Find(id) != null).ToList();
            return known.Count == 0 ? null : new LocationSet(known);
        }

        public static void ClearEntitiesCache(OutputModel model)
        {
            model.ClearEntitiesCache();
        }

        public IEnumerable<LocationReference> GetReferences(OutputModel model, RecursionLevel level = RecursionLevel.Self)
        {
            var entities = _ids.Select(model.Find).Where(e => e != null).ToList();
            if (level == RecursionLevel.EntityAndSelf)
            {
                entities = entities.Concat(entities.SelectMany(model.Children)).Distinct().ToList();
            }
            return entities;
        }

        public bool AreAllFaces(OutputModel model)
        {
            return _ids.All(id => model.Find(id)?.IsFace == true);
        }

        public override bool Equals(object obj)
        {
            return obj is LocationSet other && _ids.SetEquals(other._ids);
        }

        public override int GetHashCode()
        {
            return _ids.Aggregate(17, (hash, id) => hash * 31 + id.GetHashCode());
        }

        public override string ToString()
        {
            return "[" + string.Join(", ", _ids) + "]";
        }
    }

    public static class LocationSetExtensions
    {
        public static bool IsNullOrEmpty(this LocationSet set)
        {
            return set == null || set.Ids.Count == 0;
        }
    }
}

namespace Melmedex.Study.Core.Common.Expressions
{
    // Location functions evaluated on a modeling anchor's output model. An entity lies in a set
    // when it or its body is in the set.
    public static class ASimFunctionProviderHelpers
    {
        public static LocationSet AllFaces(DataReference modelingAnchor)
        {
            return new LocationSet(Model(modelingAnchor).Entities.Where(e => e.IsFace).Select(e => e.Id));
        }

        public static LocationSet AllBodies(DataReference modelingAnchor)
        {
            return new LocationSet(Model(modelingAnchor).Entities.Where(e => !e.IsFace).Select(e => e.Id));
        }

        // What both cover, at the finer level: the entities of each that lie in the other.
        public static LocationSet Intersect(LocationSet a, LocationSet b, DataReference modelingAnchor)
        {
            var model = Model(modelingAnchor);
            return new LocationSet(Within(a, b, model).Concat(Within(b, a, model)));
        }

        // The entities of a that do not lie in b.
        public static LocationSet Subtract(LocationSet a, LocationSet b, DataReference modelingAnchor)
        {
            return new LocationSet(a.Ids.Except(Within(a, b, Model(modelingAnchor))));
        }

        private static IEnumerable<ulong> Within(LocationSet a, LocationSet b, OutputModel model)
        {
            return a.Ids.Where(id => b.Ids.Contains(id) || (model.Find(id)?.BodyId is ulong body && b.Ids.Contains(body))).ToList();
        }

        private static OutputModel Model(DataReference modelingAnchor)
        {
            return modelingAnchor.Bind<Anchor>().OutputModel;
        }
    }
}
