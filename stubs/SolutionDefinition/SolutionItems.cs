// Stand-in for the solver-definition reader's solution items (boundary conditions, loads, material
// assignments), their time-table entries and the time manager; filled from SolutionDefinition.db.
using System.Collections.Generic;
using Apollo.SolutionDefinition.Timeable;
using UnitsNet;

namespace Apollo.SolutionDefinition.Timeable
{
    public interface IDataDefinition
    {
    }

    public enum InterpolationType
    {
        Step,
        Linear
    }
}

namespace ApolloSolutionDefinitionManaged
{
    public interface ITimeableObjectWrapper
    {
    }

    public class TimedObjectsManagerWrapper
    {
        internal Dictionary<ITimeableObjectWrapper, SortedDictionary<double, IDataDefinition>> Tables { get; } = new Dictionary<ITimeableObjectWrapper, SortedDictionary<double, IDataDefinition>>();

        internal Dictionary<ITimeableObjectWrapper, InterpolationType> Interpolation { get; } = new Dictionary<ITimeableObjectWrapper, InterpolationType>();

        internal Dictionary<ITimeableObjectWrapper, bool> InitialConditions { get; } = new Dictionary<ITimeableObjectWrapper, bool>();

        // Ascending time order.
        public Dictionary<double, IDataDefinition> GetTimeDataDefinitionPairs(ITimeableObjectWrapper item)
        {
            return new Dictionary<double, IDataDefinition>(Tables[item]);
        }

        public InterpolationType GetInterpolationTypeForTimedObject(ITimeableObjectWrapper item)
        {
            return Interpolation[item];
        }

        public bool IsInitialCondition(ITimeableObjectWrapper item)
        {
            return InitialConditions[item];
        }
    }

    public enum SolutionItemType
    {
        Acceleration,
        Convection,
        CurrentDensity,
        Displacement,
        ElectricCurrent,
        ElectricPotential,
        FixedSupport,
        Force,
        FrictionlessSupport,
        FullConvection,
        FullConvectionRadiation,
        HeatFlow,
        HeatFlux,
        Joint,
        Mass,
        MassFlow,
        MaterialAssignment,
        Moment,
        Opening,
        Pressure,
        RemoteForce,
        RotatingWall,
        RotationalVelocity,
        SwirlInlet,
        Symmetry,
        Temperature,
        TotalPressure,
        Velocity,
        Wall
    }

    // Item types without values of their own (FixedSupport, FrictionlessSupport, Opening, Symmetry,
    // Wall) are plain SolutionItemWrappers.
    public class SolutionItemWrapper
    {
        public string Name { get; internal set; }

        public SolutionItemType ItemType { get; internal set; }
    }

    public class MaterialAssignmentWrapper : SolutionItemWrapper
    {
        public object MaterialIdentifier { get; internal set; }
    }

    public class XmlMaterialLibraryIdentifier
    {
        public string MaterialName { get; internal set; }
    }

    public class AccelerationWrapper : SolutionItemWrapper
    {
        public Acceleration X { get; internal set; }
        public Acceleration Y { get; internal set; }
        public Acceleration Z { get; internal set; }
    }

    public class ConvectionWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public HeatTransferCoefficient FilmCoefficient { get; internal set; }
    }

    public class ConvectionDataWrapper : IDataDefinition
    {
        public HeatTransferCoefficient FilmCoefficient { get; internal set; }
    }

    public class CurrentDensityWrapper : SolutionItemWrapper
    {
        public ElectricCurrentDensity Value { get; internal set; }
    }

    // A component given as "free" is unconstrained.
    public class DisplacementWrapper : SolutionItemWrapper
    {
        public Length X { get; internal set; }
        public Length Y { get; internal set; }
        public Length Z { get; internal set; }

        public bool IsXFree() => X.Meters == double.MaxValue;
        public bool IsYFree() => Y.Meters == double.MaxValue;
        public bool IsZFree() => Z.Meters == double.MaxValue;
    }

    public class ElectricCurrentWrapper : SolutionItemWrapper
    {
        public ElectricCurrent Value { get; internal set; }
    }

    public class ElectricPotentialWrapper : SolutionItemWrapper
    {
        public ElectricPotential Value { get; internal set; }
    }

    public class ForceWrapper : SolutionItemWrapper
    {
        public Force X { get; internal set; }
        public Force Y { get; internal set; }
        public Force Z { get; internal set; }
    }

    public class FullConvectionRadiationWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public HeatTransferCoefficient FilmCoefficient { get; internal set; }
        public Temperature Temperature { get; internal set; }
        public Temperature FarfieldTemperature { get; internal set; }
        public double Emissivity { get; internal set; }
    }

    public class FullConvectionRadiationDataWrapper : IDataDefinition
    {
        public HeatTransferCoefficient FilmCoefficient { get; internal set; }
        public Temperature Temperature { get; internal set; }
        public Temperature FarfieldTemperature { get; internal set; }
        public double Emissivity { get; internal set; }
    }

    public class FullConvectionWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public HeatTransferCoefficient FilmCoefficient { get; internal set; }
        public Temperature Temperature { get; internal set; }
    }

    public class FullConvectionDataWrapper : IDataDefinition
    {
        public HeatTransferCoefficient FilmCoefficient { get; internal set; }
        public Temperature Temperature { get; internal set; }
    }

    public class HeatFlowWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public HeatFlowRate Value { get; internal set; }
    }

    public class HeatFlowDataWrapper : IDataDefinition
    {
        public HeatFlowRate Value { get; internal set; }
    }

    // UnitsNet's Power holds a decimal; the mapper reads heat flows as doubles (Func<T, double>).
    public struct HeatFlowRate
    {
        public double Watts { get; internal set; }

        public override string ToString() => Watts.ToString(System.Globalization.CultureInfo.InvariantCulture) + " W";
    }

    public class HeatFluxWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public HeatFlux Value { get; internal set; }
    }

    public class HeatFluxDataWrapper : IDataDefinition
    {
        public HeatFlux Value { get; internal set; }
    }

    // Translation and Rotation components given as "free" are unconstrained.
    public class JointWrapper : SolutionItemWrapper
    {
        public Length[] Translation { get; internal set; }
        public Angle[] Rotation { get; internal set; }
        public double[] Origin { get; internal set; }
        public Quaternion Quat { get; internal set; }
    }

    public class Quaternion
    {
        public double W { get; internal set; }
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
    }

    public class MassFlowWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public MassFlow Value { get; internal set; }
    }

    public class MassFlowDataWrapper : IDataDefinition
    {
        public MassFlow Value { get; internal set; }
    }

    public class MassWrapper : SolutionItemWrapper
    {
        public Mass Value { get; internal set; }
    }

    public class MomentWrapper : SolutionItemWrapper
    {
        public Torque X { get; internal set; }
        public Torque Y { get; internal set; }
        public Torque Z { get; internal set; }
    }

    public class PressureWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public Pressure Value { get; internal set; }
    }

    public class PressureDataWrapper : IDataDefinition
    {
        public Pressure Value { get; internal set; }
    }

    public class RemoteForceWrapper : SolutionItemWrapper
    {
        public Force X { get; internal set; }
        public Force Y { get; internal set; }
        public Force Z { get; internal set; }
        public double[] Origin { get; internal set; }
    }

    public class RotatingWallWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public RotationalSpeed X { get; internal set; }
        public RotationalSpeed Y { get; internal set; }
        public RotationalSpeed Z { get; internal set; }
    }

    public class RotatingWallDataWrapper : IDataDefinition
    {
        public RotationalSpeed X { get; internal set; }
        public RotationalSpeed Y { get; internal set; }
        public RotationalSpeed Z { get; internal set; }
    }

    public class RotationalVelocityWrapper : SolutionItemWrapper
    {
        public RotationalSpeed[] AngularVelocity { get; internal set; }
        public double[] Origin { get; internal set; }
    }

    public class SwirlInletWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public Speed Velocity { get; internal set; }
        public RotationalSpeed X { get; internal set; }
        public RotationalSpeed Y { get; internal set; }
        public RotationalSpeed Z { get; internal set; }
    }

    public class SwirlInletDataWrapper : IDataDefinition
    {
        public Speed Velocity { get; internal set; }
        public RotationalSpeed X { get; internal set; }
        public RotationalSpeed Y { get; internal set; }
        public RotationalSpeed Z { get; internal set; }
    }

    public class TemperatureWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public Temperature Value { get; internal set; }
    }

    public class TemperatureDataWrapper : IDataDefinition
    {
        public Temperature Value { get; internal set; }
    }

    public class TotalPressureWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public Pressure Value { get; internal set; }
    }

    public class TotalPressureDataWrapper : IDataDefinition
    {
        public Pressure Value { get; internal set; }
    }

    public class VelocityWrapper : SolutionItemWrapper, ITimeableObjectWrapper
    {
        public Speed X { get; internal set; }
        public Speed Y { get; internal set; }
        public Speed Z { get; internal set; }
    }

    public class VelocityDataWrapper : IDataDefinition
    {
        public Speed X { get; internal set; }
        public Speed Y { get; internal set; }
        public Speed Z { get; internal set; }
    }
}
