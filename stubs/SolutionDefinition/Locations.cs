// Stand-in for the solver-definition reader's item locations: the whole model, a part (body), a
// surface (face) of a part, or a remote source point with its targets; ids are the editor's body and
// face ids, -1 meaning all.
using System.Collections.Generic;

namespace ApolloSolutionDefinitionManaged
{
    public class LocationBase
    {
    }

    public class GlobalLocationWrapper : LocationBase
    {
    }

    public class PartLocationWrapper : LocationBase
    {
        public const int AllParts = -1;

        public int PartId { get; internal set; }
    }

    public class SurfaceLocationWrapper : LocationBase
    {
        public const int AllSurfaces = -1;

        public int PartId { get; internal set; }

        public int SurfaceId { get; internal set; }
    }

    public class RemoteSourceLocationWrapper : LocationBase
    {
        public Point Source { get; internal set; }

        public List<LocationBase> Targets { get; } = new List<LocationBase>();
    }

    public class Point
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
    }
}
