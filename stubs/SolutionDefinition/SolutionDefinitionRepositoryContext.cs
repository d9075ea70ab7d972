// Stand-in for the solver-definition reader: reads the solutions, their items, the items' locations
// and time tables from SolutionDefinition.db, a plain text file of the stand-in's own:
//
//   One record per line; blank lines and lines starting with '#' are skipped. A record is a head
//   (a kind word and its arguments, separated by spaces) optionally followed by "; key=value" pairs.
//   solution <id>; name=<text>; type=<SolutionType, e.g. Static or Fluid,HeatTransfer>; behavior=<Static|Steady|Transient>
//   item <SolutionItemType>; name=<text>; <Property>=<value>...; interpolation=<Step|Linear>; initial=true; material=<name>
//       an item of the last solution, with the properties of its wrapper (below); interpolation (default Step)
//       and initial (default false, an initial condition) are for items that take a time table;
//       MaterialAssignment takes material=, the name of a material of SolutionMaterials.xml
//   location global | part <partId> | surface <partId> <surfaceId> | remote [<x> <y> <z>]
//       a location of the last item; ids are the editor's body and face ids (integers), '*' is all
//       parts / all surfaces; remote without a point has no source
//   target part <partId> | surface <partId> <surfaceId>
//       a target of the last remote location
//   time <seconds>; <Property>=<value>...
//       an entry of the last item's time table, with the item's properties; times in any order
//   Properties (time entries take the same): Force, Moment, Acceleration, Velocity, RotatingWall, Displacement:
//   X, Y, Z; RemoteForce: X, Y, Z, Origin; Pressure, TotalPressure, HeatFlow, HeatFlux, MassFlow, Mass,
//   Temperature, ElectricCurrent, ElectricPotential, CurrentDensity: Value; Convection: FilmCoefficient;
//   FullConvection: FilmCoefficient, Temperature; FullConvectionRadiation: FilmCoefficient, Temperature,
//   FarfieldTemperature, Emissivity; SwirlInlet: Velocity, X, Y, Z; Joint: Translation, Rotation, Origin, Quat;
//   RotationalVelocity: AngularVelocity, Origin; FixedSupport, FrictionlessSupport, Opening, Symmetry, Wall: none.
//   Values: numbers with '.' in SI units (N, Pa, W, kg/s, m, rad, rad/s, m/s, ...) except temperatures in
//   degrees Celsius; "free" is an unconstrained degree of freedom; vectors are comma-separated (x,y,z),
//   a quaternion is w,x,y,z. Names cannot contain ';'.
//   Example:
//     solution 1; name=Structural; type=Static; behavior=Static
//     item Force; name=Force 1; X=0; Y=-100; Z=0
//     location surface 1 3
//     solution 2; name=Flow; type=Fluid; behavior=Transient
//     item HeatFlow; name=Heater; Value=100; interpolation=Linear
//     location part 2
//     time 0; Value=100
//     time 5; Value=200
using Apollo.SolutionDefinition.Timeable;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnitsNet;
using UnitsNet.Units;

namespace ApolloSolutionDefinitionManaged
{
    public class SolutionDefinitionRepositoryContext : IDisposable
    {
        public SolutionDefinitionRepositoryContext(string dbFileName)
        {
            SolutionWrapper solution = null;
            SolutionItemWrapper item = null;
            RemoteSourceLocationWrapper remote = null;
            int lineNumber = 0;
            foreach (var line in File.ReadAllLines(dbFileName))
            {
                lineNumber++;
                var text = line.Trim();
                if (text.Length == 0 || text.StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    var parts = text.Split(';').Select(p => p.Trim()).ToArray();
                    var head = parts[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var pairs = parts.Skip(1).Where(p => p.Length > 0)
                        .ToDictionary(p => p.Substring(0, p.IndexOf('=')).Trim(), p => p.Substring(p.IndexOf('=') + 1).Trim());
                    switch (head[0])
                    {
                        case "solution":
                            solution = new SolutionWrapper { Id = uint.Parse(head[1]), Name = Take(pairs, "name") };
                            solution.SolutionType = Enum.Parse<SolutionType>(Take(pairs, "type"));
                            solution.SolutionBehavior = Enum.Parse<SolutionBehavior>(Take(pairs, "behavior"));
                            SolutionRepo.Solutions.Add(solution);
                            SolutionItemRepo.Items[solution] = new List<SolutionItemWrapper>();
                            break;
                        case "item":
                            var itemType = Enum.Parse<SolutionItemType>(head[1]);
                            item = (SolutionItemWrapper)Activator.CreateInstance(WrapperType(head[1] + "Wrapper") ?? typeof(SolutionItemWrapper));
                            item.ItemType = itemType;
                            item.Name = Take(pairs, "name");
                            if (item is MaterialAssignmentWrapper assignment)
                            {
                                assignment.MaterialIdentifier = new XmlMaterialLibraryIdentifier { MaterialName = Take(pairs, "material") };
                            }
                            if (item is ITimeableObjectWrapper timed)
                            {
                                TimeManager.Interpolation[timed] = Enum.Parse<InterpolationType>(Take(pairs, "interpolation") ?? "Step");
                                TimeManager.InitialConditions[timed] = bool.Parse(Take(pairs, "initial") ?? "false");
                                TimeManager.Tables[timed] = new SortedDictionary<double, IDataDefinition>();
                            }
                            SetAll(item, pairs);
                            SolutionItemRepo.Items[solution].Add(item);
                            LocationRepo.Locations[item] = new List<LocationBase>();
                            break;
                        case "location":
                            var location = ParseLocation(head);
                            remote = location as RemoteSourceLocationWrapper ?? remote;
                            LocationRepo.Locations[item].Add(location);
                            break;
                        case "target":
                            remote.Targets.Add(ParseLocation(head));
                            break;
                        case "time":
                            var data = (IDataDefinition)Activator.CreateInstance(WrapperType(item.ItemType + "DataWrapper"));
                            SetAll(data, pairs);
                            TimeManager.Tables[(ITimeableObjectWrapper)item].Add(SolutionDefinitionValues.Number(head[1]), data);
                            break;
                        default:
                            throw new FormatException("unknown record " + head[0]);
                    }
                }
                catch (Exception e) when (e is not InvalidDataException)
                {
                    throw new InvalidDataException($"{dbFileName}:{lineNumber}: {e.Message}", e);
                }
            }
        }

        public SolutionItemRepository SolutionItemRepo { get; } = new SolutionItemRepository();

        public SolutionRepository SolutionRepo { get; } = new SolutionRepository();

        public LocationRepository LocationRepo { get; } = new LocationRepository();

        public TimedObjectsManagerWrapper TimeManager { get; } = new TimedObjectsManagerWrapper();

        public void Dispose()
        {
            // Everything is read in the constructor; no file stays open.
        }

        private static string Take(Dictionary<string, string> pairs, string key)
        {
            pairs.Remove(key, out var value);
            return value;
        }

        private static Type WrapperType(string name)
        {
            return typeof(SolutionItemWrapper).Assembly.GetType("ApolloSolutionDefinitionManaged." + name);
        }

        private static void SetAll(object target, Dictionary<string, string> pairs)
        {
            foreach (var pair in pairs)
            {
                SolutionDefinitionValues.Set(target, pair.Key, pair.Value);
            }
        }

        private static LocationBase ParseLocation(string[] head)
        {
            switch (head[1])
            {
                case "global":
                    return new GlobalLocationWrapper();
                case "part":
                    return new PartLocationWrapper { PartId = Id(head[2]) };
                case "surface":
                    return new SurfaceLocationWrapper { PartId = Id(head[2]), SurfaceId = Id(head[3]) };
                case "remote":
                    var source = head.Length < 5 ? null : new Point { X = SolutionDefinitionValues.Number(head[2]), Y = SolutionDefinitionValues.Number(head[3]), Z = SolutionDefinitionValues.Number(head[4]) };
                    return new RemoteSourceLocationWrapper { Source = source };
                default:
                    throw new FormatException("unknown location " + head[1]);
            }
        }

        private static int Id(string text)
        {
            return text == "*" ? PartLocationWrapper.AllParts : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class SolutionRepository
    {
        internal List<SolutionWrapper> Solutions { get; } = new List<SolutionWrapper>();

        public IEnumerable<SolutionWrapper> GetAllSolutions()
        {
            return Solutions;
        }

        public uint GetId(SolutionWrapper solution)
        {
            return solution.Id;
        }
    }

    public class SolutionItemRepository
    {
        internal Dictionary<SolutionWrapper, List<SolutionItemWrapper>> Items { get; } = new Dictionary<SolutionWrapper, List<SolutionItemWrapper>>();

        public IEnumerable<SolutionItemWrapper> GetSolutionItems(SolutionWrapper solution)
        {
            return Items[solution];
        }
    }

    public class LocationRepository
    {
        internal Dictionary<SolutionItemWrapper, List<LocationBase>> Locations { get; } = new Dictionary<SolutionItemWrapper, List<LocationBase>>();

        public IEnumerable<LocationBase> GetLocationsForItem(SolutionItemWrapper item, SolutionWrapper solution)
        {
            return Locations[item];
        }
    }

    public class SolutionWrapper
    {
        internal uint Id { get; set; }

        public string Name { get; internal set; }

        public SolutionType SolutionType { get; internal set; }

        public SolutionBehavior SolutionBehavior { get; internal set; }
    }

    [Flags]
    public enum SolutionType
    {
        Static = 1,
        ElectricConduction = 2,
        Fluid = 4,
        HeatTransfer = 8,
        Modal = 16
    }

    public enum SolutionBehavior
    {
        Static,
        Steady,
        Transient
    }

    // Turns the text of a value into the property's type: numbers, "free", enums, vectors, quaternions
    // and UnitsNet quantities (SI units, temperatures in degrees Celsius).
    internal static class SolutionDefinitionValues
    {
        private static readonly Dictionary<Type, Enum> Units = new Dictionary<Type, Enum>
        {
            { typeof(Temperature), TemperatureUnit.DegreeCelsius },
            { typeof(MassFlow), MassFlowUnit.KilogramPerSecond },
            { typeof(Angle), AngleUnit.Radian },
        };

        internal static double Number(string text)
        {
            return text == "free" ? double.MaxValue : double.Parse(text, CultureInfo.InvariantCulture);
        }

        internal static void Set(object target, string name, string text)
        {
            var property = target.GetType().GetProperty(name) ?? throw new FormatException($"{target.GetType().Name} has no {name}");
            property.SetValue(target, Parse(property.PropertyType, text));
        }

        private static object Parse(Type type, string text)
        {
            if (type.IsArray || type == typeof(Quaternion))
            {
                var element = type.IsArray ? type.GetElementType() : typeof(double);
                var values = text.Split(',').Select(t => Parse(element, t.Trim())).ToArray();
                if (!type.IsArray)
                {
                    return new Quaternion { W = (double)values[0], X = (double)values[1], Y = (double)values[2], Z = (double)values[3] };
                }
                var array = Array.CreateInstance(element, values.Length);
                Array.Copy(values, array, values.Length);
                return array;
            }
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(double))
            {
                return Number(text);
            }
            if (type == typeof(HeatFlowRate))
            {
                return new HeatFlowRate { Watts = Number(text) };
            }
            var unit = Units.TryGetValue(type, out var u) ? u : Quantity.Infos.First(i => i.ValueType == type).BaseUnitInfo.Value;
            return Quantity.From(Number(text), unit);
        }
    }
}
