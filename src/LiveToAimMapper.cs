/*
 * Translates a live solution's setup (its solution type, boundary items, material assignments and
 * materials) into the DTOs and property strings of the target study model.
 * ConvertCalculationAndPhysicsType produces the physics flags and calculation type that
 * ConvertBoundary takes as inputs. ConvertBoundary switches on each item's type to choose a target
 * type name, a parent and a map of property strings. ConvertLocation turns source location
 * wrappers into a LocationSet clipped to the physics region, and both the boundary and the
 * material-assignment conversions use it. Time-varying values come from the time manager as
 * time-keyed tables and are written either as chained "if (Time < t)" expressions or as
 * time-to-value dictionaries. Numbers are formatted with the invariant culture and are mostly
 * followed by a bracketed unit.
 */
using Melmedex.Study.Core.Common;
using Melmedex.Study.Core.Common.Expressions;
using Melmedex.Study.Core.Common.Referencing;
using Melmedex.Study.Core.ReferenceManager.Contracts;
using Apollo.SolutionDefinition.Timeable;
using ApolloSolutionDefinitionManaged;
using SpaceClaim;
using SpaceClaim.SpecialResultsFoundation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static SpaceClaim.FullEmbedding;

namespace Melmedex.Modeling.Core
{
    /// <summary>
    /// Stateless static mapper: every method works only on its arguments, so calls can be made in
    /// any order as long as each gets the inputs it needs.
    /// </summary>
    internal static class LiveToAimMapper
    {
        /// <summary>
        /// Derives the target calculation type and physics flags from the live solution. Each set
        /// SolutionType flag adds one PhysicsType flag. For example, Static|HeatTransfer gives
        /// Mechanical|Thermal. A pure fluid solution also gains Thermal when any item needs an
        /// energy equation. The calculation type then comes from SolutionBehavior, unless fluid
        /// transients are disallowed.
        /// </summary>
        public static Tuple<Melmedex.Study.Core.Common.CalculationType, Melmedex.Study.Core.Common.PhysicsType> ConvertCalculationAndPhysicsType(SolutionWrapper liveSolution, SolutionItemRepository itemRepo, bool fluidTransientAllowed, TimedObjectsManagerWrapper timeManager)
        {
            SolutionBehavior solutionBehavior = liveSolution.SolutionBehavior;
            SolutionType solutionType = liveSolution.SolutionType;
            // Equality, not HasFlag: only a type that is exactly Modal takes this early exit,
            // which always reports mechanical physics.
            if (solutionType == SolutionType.Modal)
            {
                return new Tuple<Melmedex.Study.Core.Common.CalculationType, Melmedex.Study.Core.Common.PhysicsType>(Melmedex.Study.Core.Common.CalculationType.Modal, Melmedex.Study.Core.Common.PhysicsType.Mechanical);
            }
            // Static is the fallback calculation type. It stays in place when SolutionBehavior is
            // neither Steady nor Transient and fluid transients are allowed or there is no fluid.
            Melmedex.Study.Core.Common.CalculationType c = Melmedex.Study.Core.Common.CalculationType.Static;
            Melmedex.Study.Core.Common.PhysicsType p = Melmedex.Study.Core.Common.PhysicsType.Unknown;
            // The flags accumulate independently, so a combined solution type yields a combined
            // PhysicsType. For example, Fluid|HeatTransfer gives Fluid|Thermal.
            if (solutionType.HasFlag(SolutionType.Static))
            {
                p |= Melmedex.Study.Core.Common.PhysicsType.Mechanical;
            }
            if (solutionType.HasFlag(SolutionType.ElectricConduction))
            {
                p |= Melmedex.Study.Core.Common.PhysicsType.Electric;
            }
            if (solutionType.HasFlag(SolutionType.Fluid))
            {
                p |= Melmedex.Study.Core.Common.PhysicsType.Fluid;
            }
            if (solutionType.HasFlag(SolutionType.HeatTransfer))
            {
                p |= Melmedex.Study.Core.Common.PhysicsType.Thermal;
            }
            // None of the four recognised flags was set. The caller gets an exception instead of
            // an Unknown physics type.
            if (p == Melmedex.Study.Core.Common.PhysicsType.Unknown)
            {
                throw new ArgumentException("Unable to convert to appropriate PhysicsType");
            }
            // Exact equality, so this only runs when Fluid is the sole flag. A solution that
            // already has HeatTransfer has Thermal set and skips the scan.
            if (p == Melmedex.Study.Core.Common.PhysicsType.Fluid)
            {
                bool anyInitialConditionsAreRequired = false;
                foreach (var item in itemRepo.GetSolutionItems(liveSolution))
                {
                    // Heat-flow, heat-flux and both full-convection items count, and so does a
                    // temperature that is not an initial condition. An initial temperature alone
                    // does not switch on the thermal physics. The loop stops at the first match.
                    if (item.ItemType == SolutionItemType.HeatFlow || item.ItemType == SolutionItemType.HeatFlux || item.ItemType == SolutionItemType.FullConvection || item.ItemType == SolutionItemType.FullConvectionRadiation || (item.ItemType == SolutionItemType.Temperature && !IsInitialTemperature(item, timeManager)))
                    {
                        anyInitialConditionsAreRequired = true;
                        break;
                    }
                }
                if (anyInitialConditionsAreRequired)
                {
                    p |= Melmedex.Study.Core.Common.PhysicsType.Thermal;
                }
            }
            // Any solution with fluid physics is forced to Steady when transients are not allowed
            // for fluids, whatever its SolutionBehavior.
            if (p.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid) && !fluidTransientAllowed)
            {
                c = Melmedex.Study.Core.Common.CalculationType.Steady;
            }
            else
            {
                // Behaviors other than Steady and Transient match no case and keep the Static
                // default set above.
                switch (solutionBehavior)
                {
                    case SolutionBehavior.Steady:
                        c = Melmedex.Study.Core.Common.CalculationType.Steady;
                        break;
                    case SolutionBehavior.Transient:
                        c = Melmedex.Study.Core.Common.CalculationType.Transient;
                        break;
                }
            }
            return new Tuple<Melmedex.Study.Core.Common.CalculationType, Melmedex.Study.Core.Common.PhysicsType>(c, p);
        }

        /// <summary>
        /// Builds one BoundaryDTO for a solution item. Location, the optional location expression
        /// and the display name are filled first. The switch then sets TypeName, Parent and
        /// PropertyValues per item type, and some cases overwrite Location. Item types without a
        /// case, and combinations no branch handles, return the DTO with only the common fields
        /// set. physicsType and calcType are the values from ConvertCalculationAndPhysicsType.
        /// </summary>
        public static BoundaryDTO ConvertBoundary(SolutionItemWrapper item, Melmedex.Study.Core.Common.PhysicsType physicsType, Melmedex.Study.Core.Common.CalculationType calcType, IEnumerable<LocationBase> locationsForItem, LocationSet physicsRegionAllComponents, IDocument activeDocument, Melmedex.Study.Services.Controls.Modeling.Modeling modelingAnchor, UInt32 solutionId, TimedObjectsManagerWrapper timeManager)
        {
            var aimLoad = new BoundaryDTO();
            // Holds "AllBodies()" or "AllFaces()" only when the item has one location that covers
            // everything. Otherwise it is null, and the explicit Location below is what identifies
            // the target.
            aimLoad.LocationExpression = ConvertLocationToLocationExpression(locationsForItem);
            aimLoad.Location = ConvertLocation(locationsForItem, physicsRegionAllComponents, modelingAnchor, activeDocument, solutionId);

            if (!String.IsNullOrEmpty(item.Name))
            {
                aimLoad.DisplayText = item.Name;
            }

            // These stay null, false and Step unless the item is timeable and the study is
            // transient, so static and steady studies always use the item's own scalar values.
            Dictionary<double, IDataDefinition>? timeTableData = null;
            var timedItem = item as ITimeableObjectWrapper;
            var isTimeDependent = false;
            var interpolationType = InterpolationType.Step;
            if (timedItem != null
                && calcType == Melmedex.Study.Core.Common.CalculationType.Transient)
            {
                timeTableData = timeManager.GetTimeDataDefinitionPairs(timedItem);
                // An empty table leaves isTimeDependent false. A transient item with no time
                // entries therefore falls back to its scalar value, just as in a steady study.
                isTimeDependent = timeTableData.Any();
                interpolationType = timeManager.GetInterpolationTypeForTimedObject(timedItem);
            }

            // Each branch casts item to the matching wrapper type and dereferences it with the
            // null-forgiving operator. The item's ItemType is taken to agree with its runtime
            // wrapper class.
            switch (item.ItemType)
            {
                case SolutionItemType.Acceleration:
                    var inputAcceleration = item as AccelerationWrapper;
                    // With fluid physics, gravity is only written when Thermal is also set. A
                    // fluid-only acceleration leaves TypeName unset.
                    if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                    {
                        if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Thermal))
                        {
                            aimLoad.TypeName = "GravityDefinition";
                            aimLoad.Parent = PhysicsParent.BoundaryDomain;
                            // Gravity keeps the sign of the input acceleration, whereas the
                            // structural inertia load below negates it.
                            aimLoad.PropertyValues.Add("XComponent", $"{inputAcceleration!.X.MetersPerSecondSquared.ToString(CultureInfo.InvariantCulture)} [m s^-2]");
                            aimLoad.PropertyValues.Add("YComponent", $"{inputAcceleration.Y.MetersPerSecondSquared.ToString(CultureInfo.InvariantCulture)} [m s^-2]");
                            aimLoad.PropertyValues.Add("ZComponent", $"{inputAcceleration.Z.MetersPerSecondSquared.ToString(CultureInfo.InvariantCulture)} [m s^-2]");
                            // Gravity is placed on the boundary domain with no location, so it
                            // does not depend on the geometry that was selected.
                            aimLoad.Location = null;
                        }
                    }
                    else
                    {
                        aimLoad.TypeName = "InertiaLoad";
                        aimLoad.Parent = PhysicsParent.BoundaryDomain;
                        // Each component is negated. For example, an input acceleration of (0, 0,
                        // 9.81) becomes an inertia load of (0, 0, -9.81) m s^-2.
                        aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component1", $"{(-inputAcceleration!.X.MetersPerSecondSquared).ToString(CultureInfo.InvariantCulture)} [m s^-2]");
                        aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component2", $"{(-inputAcceleration.Y.MetersPerSecondSquared).ToString(CultureInfo.InvariantCulture)} [m s^-2]");
                        aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component3", $"{(-inputAcceleration.Z.MetersPerSecondSquared).ToString(CultureInfo.InvariantCulture)} [m s^-2]");
                        // An empty location set is replaced by null, so an inertia load with no
                        // resolved geometry has no location at all.
                        if (aimLoad.Location.IsNullOrEmpty())
                        {
                            aimLoad.Location = null;
                        }
                    }
                    break;
                case SolutionItemType.Convection:
                    aimLoad.TypeName = "Convection";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    object? filmPropValue = null;
                    if (isTimeDependent)
                    {
                        // In a time-dependent study the film coefficient is written as an empty
                        // string, and no time table is written for this item.
                        filmPropValue = String.Empty;
                    }
                    else
                    {
                        var inputConvection = item as ConvectionWrapper;
                        filmPropValue = $"{inputConvection!.FilmCoefficient.WattsPerSquareMeterCelsius.ToString(CultureInfo.InvariantCulture)} [W m^-2 C^-1]";
                    }
                    aimLoad.PropertyValues.Add("Magnitude", filmPropValue);
                    // The default convecting surfaces are all faces of the model that lie inside
                    // the physics region. The DTO's location is compared against this set.
                    LocationSet convectionDefaultLocationSet = ASimFunctionProviderHelpers.AllFaces(modelingAnchor.GetDataReference());
                    LocationSet convectionDefaultConvectingSurfaces = ASimFunctionProviderHelpers.Intersect(physicsRegionAllComponents, convectionDefaultLocationSet,
                                                              modelingAnchor.GetDataReference());
                    // When the item covers exactly the default surfaces, the explicit location is
                    // cleared. The symbolic "DefaultConvectingSurfaces()" location is stored
                    // instead, so the target keeps tracking that default set.
                    if (aimLoad.Location.Equals(convectionDefaultConvectingSurfaces))
                    {
                        aimLoad.Location = LocationSet.Empty;
                        aimLoad.PropertyValues.Add("Location", "DefaultConvectingSurfaces()");
                    }
                    break;
                case SolutionItemType.CurrentDensity:
                    var inputCurrentDensity = item as CurrentDensityWrapper;
                    aimLoad.TypeName = "Current";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    // Current density maps onto the same "Current" type as ElectricCurrent. It is
                    // told apart by a per-unit-area specification.
                    aimLoad.PropertyValues.Add("Specification", "CurrentPerUnitArea");
                    aimLoad.PropertyValues.Add("Magnitude", $"{inputCurrentDensity!.Value.AmperesPerSquareMeter.ToString(CultureInfo.InvariantCulture)} [A m^-2]");
                    break;
                case SolutionItemType.Displacement:
                    var inputDisplacement = item as DisplacementWrapper;
                    aimLoad.TypeName = "Displacement";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("Specify", "TranslationAndRotation");
                    // A free axis is written as the word "Free" instead of a distance. Fixed axes
                    // give metres, for example "0.001 [m]".
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.TranslationX",
                        inputDisplacement!.IsXFree() ? "Free" : $"{inputDisplacement.X.Meters.ToString(CultureInfo.InvariantCulture)} [m]");
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.TranslationY",
                        inputDisplacement.IsYFree() ? "Free" : $"{inputDisplacement.Y.Meters.ToString(CultureInfo.InvariantCulture)} [m]");
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.TranslationZ",
                        inputDisplacement.IsZFree() ? "Free" : $"{inputDisplacement.Z.Meters.ToString(CultureInfo.InvariantCulture)} [m]");
                    break;
                case SolutionItemType.ElectricCurrent:
                    var inputElectricCurrent = item as ElectricCurrentWrapper;
                    aimLoad.TypeName = "Current";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    // A total current in amperes. It carries no Specification, unlike
                    // CurrentDensity.
                    aimLoad.PropertyValues.Add("Magnitude", $"{inputElectricCurrent!.Value.Amperes.ToString(CultureInfo.InvariantCulture)}" + " [A]");
                    break;
                case SolutionItemType.ElectricPotential:
                    var inputElectricPotential = item as ElectricPotentialWrapper;
                    aimLoad.TypeName = "Voltage";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("Magnitude", $"{inputElectricPotential!.Value.Volts.ToString(CultureInfo.InvariantCulture)}" + " [V]");
                    break;
                case SolutionItemType.FixedSupport:
                    aimLoad.TypeName = "Support";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    // Fixed and frictionless supports share the "Support" type and differ only in
                    // SupportType.
                    aimLoad.PropertyValues.Add("SupportType", "Fixed");
                    break;
                case SolutionItemType.Force:
                    var inputForce = item as ForceWrapper;
                    aimLoad.TypeName = "Force";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("Vector.DefineBy", "Components");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component1", $"{inputForce!.X.Newtons.ToString(CultureInfo.InvariantCulture)} [N]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component2", $"{inputForce.Y.Newtons.ToString(CultureInfo.InvariantCulture)} [N]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component3", $"{inputForce.Z.Newtons.ToString(CultureInfo.InvariantCulture)} [N]");
                    break;
                case SolutionItemType.FrictionlessSupport:
                    aimLoad.TypeName = "Support";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("SupportType",
                        "Frictionless");
                    break;
                // Always becomes a region-level wall boundary, whatever the physics flags are.
                case SolutionItemType.FullConvectionRadiation:
                    var inputFullConvectionRadiation = item as FullConvectionRadiationWrapper;
                    aimLoad.TypeName = "WallBoundary";
                    aimLoad.Parent = PhysicsParent.Region;
                    aimLoad.PropertyValues.Add("Energy.Option", "ConvectionAndRadiation");

                    if (isTimeDependent)
                    {
                        // In a time-dependent study each of the four energy quantities becomes its
                        // own chained time expression built from the same table.
                        var convectionFilmValueString = ConvertTimeTableDataToExpressionString<FullConvectionRadiationDataWrapper>(timeTableData!, "W m^-2 C^-1", x => x.FilmCoefficient.WattsPerSquareMeterCelsius);
                        aimLoad.PropertyValues.Add("Energy.HeatTransferCoefficient", convectionFilmValueString);
                        var convectionConvectionTemperatureString = ConvertTimeTableDataToExpressionString<FullConvectionRadiationDataWrapper>(timeTableData!, "C", x => x.Temperature.DegreesCelsius);
                        aimLoad.PropertyValues.Add("Energy.ConvectionTemperature", convectionConvectionTemperatureString);
                        // Emissivity has no unit. The empty unit string makes the helper append no
                        // bracket suffix.
                        var convectionEmissivityString = ConvertTimeTableDataToExpressionString<FullConvectionRadiationDataWrapper>(timeTableData!, String.Empty, x => x.Emissivity);
                        aimLoad.PropertyValues.Add("Energy.Emissivity", convectionEmissivityString);
                        var convectionRadiationTemperatureString = ConvertTimeTableDataToExpressionString<FullConvectionRadiationDataWrapper>(timeTableData!, "C", x => x.FarfieldTemperature.DegreesCelsius);
                        aimLoad.PropertyValues.Add("Energy.RadiationTemperature", convectionRadiationTemperatureString);
                    }
                    else
                    {
                        aimLoad.PropertyValues.Add("Energy.HeatTransferCoefficient", $"{inputFullConvectionRadiation!.FilmCoefficient.WattsPerSquareMeterCelsius.ToString(CultureInfo.InvariantCulture)} [W m^-2 C^-1]");
                        aimLoad.PropertyValues.Add("Energy.ConvectionTemperature", $"{inputFullConvectionRadiation.Temperature.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]");
                        aimLoad.PropertyValues.Add("Energy.Emissivity", $"{inputFullConvectionRadiation.Emissivity.ToString(CultureInfo.InvariantCulture)}");
                        aimLoad.PropertyValues.Add("Energy.RadiationTemperature", $"{inputFullConvectionRadiation.FarfieldTemperature.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]");
                    }
                    break;
                case SolutionItemType.FullConvection:
                    var inputFullConvection = item as FullConvectionWrapper;
                    // With fluid physics this becomes a wall with convective energy. Without fluid
                    // it becomes a boundary-domain "Convection" with a magnitude and an ambient
                    // temperature.
                    if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                    {
                        aimLoad.TypeName = "WallBoundary";
                        aimLoad.Parent = PhysicsParent.Region;
                        aimLoad.PropertyValues.Add("Energy.Option", "Convection");
                        if (isTimeDependent)
                        {
                            var convectionFilmValueString = ConvertTimeTableDataToExpressionString<FullConvectionDataWrapper>(timeTableData!, "W m^-2 C^-1", x => x.FilmCoefficient.WattsPerSquareMeterCelsius);
                            aimLoad.PropertyValues.Add("Energy.HeatTransferCoefficient", convectionFilmValueString);
                            var convectionAmbientTemperatureString = ConvertTimeTableDataToExpressionString<FullConvectionDataWrapper>(timeTableData!, "C", x => x.Temperature.DegreesCelsius);
                            aimLoad.PropertyValues.Add("Energy.ConvectionTemperature", convectionAmbientTemperatureString);
                        }
                        else
                        {
                            aimLoad.PropertyValues.Add("Energy.HeatTransferCoefficient", $"{inputFullConvection!.FilmCoefficient.WattsPerSquareMeterCelsius.ToString(CultureInfo.InvariantCulture)} [W m^-2 C^-1]");
                            aimLoad.PropertyValues.Add("Energy.ConvectionTemperature", $"{inputFullConvection.Temperature.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]");
                        }
                    }
                    else
                    {
                        aimLoad.TypeName = "Convection";
                        aimLoad.Parent = PhysicsParent.BoundaryDomain;
                        object? magnitudeValueString = null;
                        object? ambientTempValueString = null;
                        if (isTimeDependent)
                        {
                            // In a time-dependent study the film coefficient is left as an empty
                            // string. Only the ambient temperature gets a time table, and it is
                            // stored as a dictionary from time to value.
                            magnitudeValueString = String.Empty;
                            // timeTableData is non-null here because isTimeDependent can only be
                            // true after the table was fetched.
                            ambientTempValueString = ConvertApolloTimeTableToAimTable<FullConvectionDataWrapper>(timeTableData, interpolationType, x => $"{x.Temperature.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]");
                        }
                        else
                        {
                            magnitudeValueString = $"{inputFullConvection!.FilmCoefficient.WattsPerSquareMeterCelsius.ToString(CultureInfo.InvariantCulture)} [W m^-2 C^-1]";
                            ambientTempValueString = $"{inputFullConvection.Temperature.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]";
                        }
                        aimLoad.PropertyValues.Add("Magnitude", magnitudeValueString);
                        aimLoad.PropertyValues.Add("AmbientTemperature", ambientTempValueString);
                    }
                    break;
                case SolutionItemType.HeatFlow:
                    var inputHeatFlow = item as HeatFlowWrapper;
                    // In fluid studies heat flow becomes a wall energy option. Otherwise it
                    // becomes a boundary-domain load whose type depends on the geometry.
                    if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                    {
                        aimLoad.TypeName = "WallBoundary";
                        aimLoad.Parent = PhysicsParent.Region;
                        aimLoad.PropertyValues.Add("Energy.Option", "HeatFlow");
                        if (isTimeDependent)
                        {
                            aimLoad.PropertyValues.Add("Energy.HeatFlow", ConvertTimeTableDataToExpressionString<HeatFlowDataWrapper>(timeTableData!, "W", x => x.Value.Watts));
                        }
                        else
                        {
                            aimLoad.PropertyValues.Add("Energy.HeatFlow", $"{inputHeatFlow!.Value.Watts.ToString(CultureInfo.InvariantCulture)} [W]");
                        }
                    }
                    else
                    {
                        object? valueString = null;
                        if (isTimeDependent)
                        {
                            // Structural or thermal studies get a time-to-value dictionary, which
                            // can include step points. Fluid branches get a chained "if (Time <
                            // t)" expression string.
                            valueString = ConvertApolloTimeTableToAimTable<HeatFlowDataWrapper>(timeTableData!, interpolationType, x => $"{x.Value.Watts.ToString(CultureInfo.InvariantCulture)} [W]");
                        }
                        else
                        {
                            valueString = $"{inputHeatFlow!.Value.Watts.ToString(CultureInfo.InvariantCulture)} [W]";
                        }
                        // A location made up entirely of faces gives "HeatFlow". Any other
                        // location, such as bodies, gives "HeatGeneration" with the same
                        // magnitude.
                        aimLoad.TypeName = aimLoad.Location.AreAllFaces(modelingAnchor.OutputModel) ? "HeatFlow" : "HeatGeneration";
                        aimLoad.Parent = PhysicsParent.BoundaryDomain;
                        aimLoad.PropertyValues.Add("Magnitude", valueString);
                    }
                    break;
                case SolutionItemType.HeatFlux:
                    var inputHeatFlux = item as HeatFluxWrapper;
                    // In fluid studies heat flux becomes a wall energy option. Elsewhere it
                    // becomes a boundary-domain "HeatFlux" load.
                    if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                    {
                        aimLoad.TypeName = "WallBoundary";
                        aimLoad.Parent = PhysicsParent.Region;
                        if (isTimeDependent)
                        {
                            aimLoad.PropertyValues.Add("Energy.Option", "HeatFlux");
                            aimLoad.PropertyValues.Add("Energy.HeatFlux", ConvertTimeTableDataToExpressionString<HeatFluxDataWrapper>(timeTableData!, "W m^-2", x => x.Value.WattsPerSquareMeter));
                        }
                        else
                        {
                            var heatFluxValue = inputHeatFlux!.Value.WattsPerSquareMeter;
                            // A steady flux of exactly zero is written as an insulated wall
                            // instead of a zero heat flux. For example, 0 W m^-2 gives "Insulated"
                            // and 250 W m^-2 gives "HeatFlux" with "250 [W m^-2]".
                            if (heatFluxValue != 0)
                            {
                                aimLoad.PropertyValues.Add("Energy.Option", "HeatFlux");
                                aimLoad.PropertyValues.Add("Energy.HeatFlux", $"{heatFluxValue.ToString(CultureInfo.InvariantCulture)} [W m^-2]");
                            }
                            else
                            {
                                aimLoad.PropertyValues.Add("Energy.Option", "Insulated");
                            }
                        }
                    }
                    else
                    {
                        object? valueString = null;
                        if (isTimeDependent)
                        {
                            valueString = ConvertApolloTimeTableToAimTable<HeatFluxDataWrapper>(timeTableData!, interpolationType, x => $"{x.Value.WattsPerSquareMeter.ToString(CultureInfo.InvariantCulture)} [W m^-2]");
                        }
                        else
                        {
                            valueString = $"{inputHeatFlux!.Value.WattsPerSquareMeter.ToString(CultureInfo.InvariantCulture)} [W m^-2]";
                        }
                        aimLoad.TypeName = "HeatFlux";
                        aimLoad.Parent = PhysicsParent.BoundaryDomain;
                        aimLoad.PropertyValues.Add("Magnitude", valueString);
                    }
                    break;
                // A joint is written as a remotely applied displacement, with all six degrees of
                // freedom, an origin and an orientation.
                case SolutionItemType.Joint:
                    var inputJoint = item as JointWrapper;
                    aimLoad.TypeName = "Displacement";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("Specify", "TranslationAndRotation");
                    aimLoad.PropertyValues.Add("AppliedRemotely", "True");

                    // Translation and Rotation are indexed 0, 1 and 2 for X, Y and Z.
                    var jointTranslation = inputJoint!.Translation;

                    // A component whose raw value equals double.MaxValue is treated as free. Any
                    // other value is written in metres, or in radians for the rotations.
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.TranslationX",
                                               IsFree(jointTranslation[0].Value) ? "Free" : $"{jointTranslation[0].Meters.ToString(CultureInfo.InvariantCulture)} [m]");
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.TranslationY",
                                               IsFree(jointTranslation[1].Value) ? "Free" : $"{jointTranslation[1].Meters.ToString(CultureInfo.InvariantCulture)} [m]");
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.TranslationZ",
                                               IsFree(jointTranslation[2].Value) ? "Free" : $"{jointTranslation[2].Meters.ToString(CultureInfo.InvariantCulture)} [m]");

                    var jointRotation = inputJoint.Rotation;

                    aimLoad.PropertyValues.Add("DegreesOfFreedom.RotationX",
                                               IsFree(jointRotation[0].Value) ? "Free" : $"{jointRotation[0].Radians.ToString(CultureInfo.InvariantCulture)} [radian]");
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.RotationY",
                                               IsFree(jointRotation[1].Value) ? "Free" : $"{jointRotation[1].Radians.ToString(CultureInfo.InvariantCulture)} [radian]");
                    aimLoad.PropertyValues.Add("DegreesOfFreedom.RotationZ",
                                               IsFree(jointRotation[2].Value) ? "Free" : $"{jointRotation[2].Radians.ToString(CultureInfo.InvariantCulture)} [radian]");
                    // The origin is written twice: once as three invariant-culture strings and
                    // once as the raw object under PointOrigin.
                    var jointOrigin = inputJoint.Origin;
                    aimLoad.PropertyValues.Add("OriginX", jointOrigin[0].ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("OriginY", jointOrigin[1].ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("OriginZ", jointOrigin[2].ToString(CultureInfo.InvariantCulture));

                    aimLoad.PropertyValues.Add("PointOrigin", jointOrigin);

                    // The joint quaternion is turned into a matrix. Its entries A00, A10 and A20
                    // give the Axis1 direction, and A01, A11 and A21 give the Axis2 direction.
                    var jointOrientation = QuatToMatrix(inputJoint.Quat);
                    aimLoad.PropertyValues.Add("Axis1.Direction.Vector.Cartesian.X", jointOrientation.A00.ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("Axis1.Direction.Vector.Cartesian.Y", jointOrientation.A10.ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("Axis1.Direction.Vector.Cartesian.Z", jointOrientation.A20.ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("Axis2.Direction.Vector.Cartesian.X", jointOrientation.A01.ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("Axis2.Direction.Vector.Cartesian.Y", jointOrientation.A11.ToString(CultureInfo.InvariantCulture));
                    aimLoad.PropertyValues.Add("Axis2.Direction.Vector.Cartesian.Z", jointOrientation.A21.ToString(CultureInfo.InvariantCulture));
                    break;
                // Only Flow.Option and Parent are fixed. The sign of the flow decides whether this
                // becomes an inlet or an outlet.
                case SolutionItemType.MassFlow:
                    var inputMassFlow = item as MassFlowWrapper;
                    aimLoad.Parent = PhysicsParent.Region;
                    aimLoad.PropertyValues.Add("Flow.Option", "MassFlow");
                    if (isTimeDependent)
                    {
                        // Both checks cast every table value to MassFlowDataWrapper. A table of
                        // all zeros satisfies both checks and is taken as an inlet, because
                        // allPositive is tested first.
                        var allPositive = timeTableData!.Values.All(x => ((MassFlowDataWrapper)x).Value.Value >= 0);
                        var allNegative = timeTableData!.Values.All(x => ((MassFlowDataWrapper)x).Value.Value <= 0);
                        if (allPositive)
                        {
                            aimLoad.TypeName = "InletBoundary";
                            var massFlowRateString = ConvertTimeTableDataToExpressionString<MassFlowDataWrapper>(timeTableData!, "kg s^-1", x => x.Value.KilogramsPerSecond);
                            aimLoad.PropertyValues.Add("Flow.MassFlow.MassFlowRate", massFlowRateString);
                        }
                        else if (allNegative)
                        {
                            // A table that is negative or zero everywhere becomes an outlet, and
                            // its values are negated so the written rate is non-negative. For
                            // example, -0.2 becomes "0.2 [kg s^-1]".
                            aimLoad.TypeName = "OutletBoundary";
                            var massFlowRateString = ConvertTimeTableDataToExpressionString<MassFlowDataWrapper>(timeTableData!, "kg s^-1", x => -x.Value.KilogramsPerSecond);
                            aimLoad.PropertyValues.Add("Flow.MassFlow.MassFlowRate", massFlowRateString);
                        }
                        else
                        {
                            // A table that changes sign cannot be written as a single inlet or
                            // outlet. It gets the type name "Error" and no flow rate.
                            aimLoad.TypeName = "Error";
                        }
                    }
                    else
                    {
                        var massFlowValue = inputMassFlow!.Value.KilogramsPerSecond;
                        // A steady rate of exactly zero counts as an inlet. Only a strictly
                        // negative rate becomes an outlet.
                        if (massFlowValue >= 0)
                        {
                            aimLoad.TypeName = "InletBoundary";
                            aimLoad.PropertyValues.Add("Flow.MassFlow.MassFlowRate", $"{massFlowValue.ToString(CultureInfo.InvariantCulture)} [kg s^-1]");
                        }
                        else
                        {
                            aimLoad.TypeName = "OutletBoundary";
                            aimLoad.PropertyValues.Add("Flow.MassFlow.MassFlowRate", $"{(-massFlowValue).ToString(CultureInfo.InvariantCulture)} [kg s^-1]");
                        }
                    }
                    break;
                case SolutionItemType.Moment:
                    var inputMoment = item as MomentWrapper;
                    aimLoad.TypeName = "Moment";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("Vector.DefineBy", "Components");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component1", $"{inputMoment!.X.NewtonMeters.ToString(CultureInfo.InvariantCulture)}[N m]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component2", $"{inputMoment.Y.NewtonMeters.ToString(CultureInfo.InvariantCulture)}[N m]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component3", $"{inputMoment.Z.NewtonMeters.ToString(CultureInfo.InvariantCulture)}[N m]");
                    break;
                // An opening is written as an outlet held at zero gauge static pressure. No Parent
                // is set on this branch.
                case SolutionItemType.Opening:
                    aimLoad.TypeName = "OutletBoundary";
                    aimLoad.PropertyValues.Add("Flow.Pressure.GaugeStaticPressure", $"0 [Pa]");
                    break;
                // Mechanical is tested first, so a study with both Mechanical and Fluid gets a
                // structural pressure. A study with neither flag leaves TypeName unset.
                case SolutionItemType.Pressure:
                    var inputPressure = item as PressureWrapper;
                    if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Mechanical))
                    {
                        aimLoad.TypeName = "Pressure";
                        aimLoad.Parent = PhysicsParent.BoundaryDomain;
                        aimLoad.PropertyValues.Add("Magnitude", $"{inputPressure!.Value.Pascals.ToString(CultureInfo.InvariantCulture)} [Pa]");
                    }
                    else if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                    {
                        // For fluid-only physics the pressure becomes an outlet gauge static
                        // pressure. It can follow a time expression when the study is transient.
                        aimLoad.TypeName = "OutletBoundary";
                        aimLoad.Parent = PhysicsParent.Region;
                        if (isTimeDependent)
                        {
                            aimLoad.PropertyValues.Add("Flow.Pressure.GaugeStaticPressure", ConvertTimeTableDataToExpressionString<PressureDataWrapper>(timeTableData!, "Pa", x => x.Value.Pascals));
                        }
                        else
                        {
                            aimLoad.PropertyValues.Add("Flow.Pressure.GaugeStaticPressure", $"{inputPressure!.Value.Pascals.ToString(CultureInfo.InvariantCulture)} [Pa]");
                        }
                    }
                    break;
                // Like Force, but marked as applied remotely and carrying the remote origin object
                // under PointOrigin.
                case SolutionItemType.RemoteForce:
                    var inputRemoteForce = item as RemoteForceWrapper;
                    aimLoad.TypeName = "Force";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("AppliedRemotely", "True");
                    aimLoad.PropertyValues.Add("Vector.DefineBy", "Components");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component1", $"{inputRemoteForce!.X.Newtons.ToString(CultureInfo.InvariantCulture)}" + " [N]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component2", $"{inputRemoteForce!.Y.Newtons.ToString(CultureInfo.InvariantCulture)}" + " [N]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component3", $"{inputRemoteForce!.Z.Newtons.ToString(CultureInfo.InvariantCulture)}" + " [N]");
                    aimLoad.PropertyValues.Add("PointOrigin", inputRemoteForce!.Origin);
                    break;
                // A rotating wall is a moving-wall boundary. Its angular speed is the length of
                // the angular-velocity vector, and its axis is the raw vector itself.
                case SolutionItemType.RotatingWall:
                    var inputRotatingWall = item as RotatingWallWrapper;
                    aimLoad.TypeName = "WallBoundary";
                    aimLoad.Parent = PhysicsParent.Region;
                    aimLoad.PropertyValues.Add("Flow.WallVelocity.Option", "Moving");
                    aimLoad.PropertyValues.Add("Flow.WallVelocity.MovingWall.Option", "Rotating");
                    if (isTimeDependent)
                    {
                        // For each time entry the speed is sqrt(x² + y² + z²). For example, (0, 3,
                        // 4) rad/s gives an AngularSpeed of 5.
                        var angularSpeedExpression = ConvertTimeTableDataToExpressionString<RotatingWallDataWrapper>(timeTableData!, "radian s^-1", x => CalculateMagnitude(x.X.RadiansPerSecond, x.Y.RadiansPerSecond, x.Z.RadiansPerSecond));
                        aimLoad.PropertyValues.Add("Flow.WallVelocity.MovingWall.AngularSpeed", angularSpeedExpression);
                        aimLoad.PropertyValues.Add("BoundaryReferenceFrame", "ZAxis");
                        // The axis expressions reuse the angular-velocity unit string, while the
                        // steady branch writes the axis components without a unit.
                        var axis1XExpression = ConvertTimeTableDataToExpressionString<RotatingWallDataWrapper>(timeTableData!, "radian s^-1", x => x.X.RadiansPerSecond);
                        aimLoad.PropertyValues.Add("Axis1X", axis1XExpression);
                        var axis1YExpression = ConvertTimeTableDataToExpressionString<RotatingWallDataWrapper>(timeTableData!, "radian s^-1", x => x.Y.RadiansPerSecond);
                        aimLoad.PropertyValues.Add("Axis1Y", axis1YExpression);
                        var axis1ZExpression = ConvertTimeTableDataToExpressionString<RotatingWallDataWrapper>(timeTableData!, "radian s^-1", x => x.Z.RadiansPerSecond);
                        aimLoad.PropertyValues.Add("Axis1Z", axis1ZExpression);
                    }
                    else
                    {
                        aimLoad.PropertyValues.Add("Flow.WallVelocity.MovingWall.AngularSpeed", $"{CalculateMagnitude(inputRotatingWall!.X.RadiansPerSecond, inputRotatingWall.Y.RadiansPerSecond, inputRotatingWall.Z.RadiansPerSecond).ToString(CultureInfo.InvariantCulture)} [radian s^-1]");
                        aimLoad.PropertyValues.Add("BoundaryReferenceFrame", "ZAxis");
                        aimLoad.PropertyValues.Add("Axis1X", $"{inputRotatingWall.X.RadiansPerSecond.ToString(CultureInfo.InvariantCulture)}");
                        aimLoad.PropertyValues.Add("Axis1Y", $"{inputRotatingWall.Y.RadiansPerSecond.ToString(CultureInfo.InvariantCulture)}");
                        aimLoad.PropertyValues.Add("Axis1Z", $"{inputRotatingWall.Z.RadiansPerSecond.ToString(CultureInfo.InvariantCulture)}");
                    }
                    // When the item's first location is a remote source, its targets replace the
                    // location computed earlier. Its source point becomes the rotation origin.
                    var rotationAxisPoint = locationsForItem.FirstOrDefault() as RemoteSourceLocationWrapper;
                    if (rotationAxisPoint != null)
                    {
                        aimLoad.Location = ConvertLocation(rotationAxisPoint.Targets, physicsRegionAllComponents, modelingAnchor, activeDocument, solutionId);
                        var rotationAxisSource = rotationAxisPoint.Source;
                        aimLoad.PropertyValues.Add("OriginX", rotationAxisSource.X);
                        aimLoad.PropertyValues.Add("OriginY", rotationAxisSource.Y);
                        aimLoad.PropertyValues.Add("OriginZ", rotationAxisSource.Z);
                    }
                    break;
                // Rotational velocity is written as an angular-velocity inertia load. The vector
                // components and the origin come straight from the wrapper.
                case SolutionItemType.RotationalVelocity:
                    var inputRotationalVelocity = item as RotationalVelocityWrapper;
                    aimLoad.TypeName = "InertiaLoad";
                    aimLoad.Parent = PhysicsParent.BoundaryDomain;
                    aimLoad.PropertyValues.Add("LoadType", "AngularVelocity");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component1", $"{inputRotationalVelocity!.AngularVelocity[0].RadiansPerSecond.ToString(CultureInfo.InvariantCulture)} [radian s^-1]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component2", $"{inputRotationalVelocity!.AngularVelocity[1].RadiansPerSecond.ToString(CultureInfo.InvariantCulture)} [radian s^-1]");
                    aimLoad.PropertyValues.Add("Vector.VectorByComponents.Component3", $"{inputRotationalVelocity!.AngularVelocity[2].RadiansPerSecond.ToString(CultureInfo.InvariantCulture)} [radian s^-1]");
                    aimLoad.PropertyValues.Add("OriginX", $"{inputRotationalVelocity!.Origin[0].ToString(CultureInfo.InvariantCulture)}");
                    aimLoad.PropertyValues.Add("OriginY", $"{inputRotationalVelocity!.Origin[1].ToString(CultureInfo.InvariantCulture)}");
                    aimLoad.PropertyValues.Add("OriginZ", $"{inputRotationalVelocity!.Origin[2].ToString(CultureInfo.InvariantCulture)}");
                    break;
                // A swirl inlet is only written when its location is made of faces. Its velocity
                // is a normal component plus a rotational part that depends on position.
                case SolutionItemType.SwirlInlet:
                    double? swirlInletOriginX = null;
                    double? swirlInletOriginY = null;
                    double? swirlInletOriginZ = null;
                    bool hasRotationAxisPoint = false;
                    // A remote-source first location supplies both the axis origin and the target
                    // faces. Without one, the face centroid is used as the origin further down.
                    var swirlInletAxisPoint = locationsForItem.FirstOrDefault() as RemoteSourceLocationWrapper;
                    if (swirlInletAxisPoint != null)
                    {
                        hasRotationAxisPoint = true;
                        var rotationAxisSourceSwirl = swirlInletAxisPoint.Source;
                        swirlInletOriginX = rotationAxisSourceSwirl.X;
                        swirlInletOriginY = rotationAxisSourceSwirl.Y;
                        swirlInletOriginZ = rotationAxisSourceSwirl.Z;

                        aimLoad.Location = ConvertLocation(swirlInletAxisPoint.Targets, physicsRegionAllComponents, modelingAnchor, activeDocument, solutionId);
                    }
                    var inputSwirl = item as SwirlInletWrapper;
                    var swirlInletLocation = aimLoad.Location;
                    var aimModel = modelingAnchor.OutputModel;
                    // The first reference of the location drives the centroid and the normal. A
                    // location with no references, or one that is not all faces, leaves TypeName
                    // unset.
                    var swirlInletReferences = swirlInletLocation.GetReferences(aimModel);
                    if (swirlInletReferences.Any() && swirlInletLocation.AreAllFaces(aimModel))
                    {
                        var swirlInletReference = swirlInletReferences.First();
                        var swirlInletModelConfig = aimModel.GetConfiguration();
                        var topologyQuery = swirlInletModelConfig.ModelTopologyQuery;
                        var swirlInletCentroid = topologyQuery.GetCentroid(swirlInletReference as IWrapTopologicalReference);

                        if (!hasRotationAxisPoint)
                        {
                            swirlInletOriginX = swirlInletCentroid.X;
                            swirlInletOriginY = swirlInletCentroid.Y;
                            swirlInletOriginZ = swirlInletCentroid.Z;
                        }

                        // The face normal is taken at the centroid and normalised, so the normal
                        // velocity component scales by a unit vector.
                        var swirlNormal = topologyQuery.GetNormalForFace(swirlInletReference as IWrapGeometryReference, swirlInletCentroid);
                        swirlNormal.Normalize();
                        // The normal is reversed, so a positive Velocity points against the face
                        // normal that the topology query reports.
                        swirlNormal = new Melmedex.Libraries.MathObjects.Vector3D(-swirlNormal.X, -swirlNormal.Y, -swirlNormal.Z);

                        aimLoad.TypeName = "InletBoundary";
                        aimLoad.Parent = PhysicsParent.Region;
                        aimLoad.PropertyValues.Add("OriginX", swirlInletOriginX);
                        aimLoad.PropertyValues.Add("OriginY", swirlInletOriginY);
                        aimLoad.PropertyValues.Add("OriginZ", swirlInletOriginZ);
                        aimLoad.PropertyValues.Add("Flow.Option", "Velocity");
                        aimLoad.PropertyValues.Add("Flow.Velocity.Option", "Components");
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.Option", "Cartesian");
                        if (isTimeDependent)
                        {
                            // Each time entry becomes three expression strings, one per Cartesian
                            // component. These are split into three time tables and chained into
                            // three "if (Time < t)" expressions.
                            var swirlTimeTableData = GetAimVelocitiesFromSwirlInletTimeTableData(timeTableData!, swirlNormal);
                            var swirlInletCartesianComponent1TimeTable = swirlTimeTableData.ToDictionary(x => x.Key, x => x.Value.Item1);
                            var cartesianComponent1Expression = ConvertTimeTableDataToExpressionString(swirlInletCartesianComponent1TimeTable);
                            aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[0]", cartesianComponent1Expression);
                            var swirlInletCartesianComponent2TimeTable = swirlTimeTableData.ToDictionary(x => x.Key, x => x.Value.Item2);
                            var cartesianComponent2Expression = ConvertTimeTableDataToExpressionString(swirlInletCartesianComponent2TimeTable);
                            aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[1]", cartesianComponent2Expression);
                            var swirlInletCartesianComponent3TimeTable = swirlTimeTableData.ToDictionary(x => x.Key, x => x.Value.Item3);
                            var cartesianComponent3Expression = ConvertTimeTableDataToExpressionString(swirlInletCartesianComponent3TimeTable);
                            aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[2]", cartesianComponent3Expression);
                        }
                        else
                        {
                            var normalCartesianComponent1 = inputSwirl!.Velocity.MetersPerSecond;
                            // Each component is Vn·n plus ω × Position. For example, the x
                            // component is Vn·nx + ωy·z − ωz·y. With n = (0, 0, 1), Vn = 2 and ω =
                            // (0, 0, 5), the result is 0 − 5·y in x, 5·x − 0 in y and 2 in z.
                            var swirlInletCartesianComponent1Expression = FormattableString.Invariant($"{(normalCartesianComponent1 * swirlNormal.X)} [m s^-1] + {inputSwirl.Y.RadiansPerSecond} [s^-1] * Position.z - {inputSwirl.Z.RadiansPerSecond} [s^-1] * Position.y");
                            aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[0]", swirlInletCartesianComponent1Expression);
                            var normalCartesianComponent2 = inputSwirl!.Velocity.MetersPerSecond;
                            var swirlInletCartesianComponent2Expression = FormattableString.Invariant($"{(normalCartesianComponent2 * swirlNormal.Y)} [m s^-1] + {inputSwirl.Z.RadiansPerSecond} [s^-1] * Position.x - {inputSwirl.X.RadiansPerSecond} [s^-1] * Position.z");
                            aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[1]", swirlInletCartesianComponent2Expression);
                            var normalCartesianComponent3 = inputSwirl!.Velocity.MetersPerSecond;
                            var swirlInletCartesianComponent3Expression = FormattableString.Invariant($"{(normalCartesianComponent3 * swirlNormal.Z)} [m s^-1] + {inputSwirl.X.RadiansPerSecond} [s^-1] * Position.y - {inputSwirl.Y.RadiansPerSecond} [s^-1] * Position.x");
                            aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[2]", swirlInletCartesianComponent3Expression);
                        }
                    }
                    break;
                // Symmetry and plain walls carry no properties beyond their type and region
                // parent.
                case SolutionItemType.Symmetry:
                    aimLoad.TypeName = "SymmetryBoundary";
                    aimLoad.Parent = PhysicsParent.Region;
                    break;
                case SolutionItemType.Temperature:
                    TemperatureWrapper? inputTemperature = item as TemperatureWrapper;
                    // An initial-condition temperature sets a starting value, while any other
                    // temperature is a boundary constraint. The branches differ for fluid and
                    // non-fluid physics.
                    if (IsInitialTemperature(item, timeManager))
                    {
                        var temperatureValue = inputTemperature!.Value.DegreesCelsius;
                        if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                        {
                            // A fluid-only initial temperature, with no Thermal flag, produces no
                            // type name.
                            if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Thermal))
                            {
                                // AttemptToFindExisting marks the DTO so that an existing
                                // InitialConditions object can be matched instead of a new one
                                // being added.
                                aimLoad.AttemptToFindExisting = true;
                                aimLoad.TypeName = "InitialConditions";
                                aimLoad.PropertyValues.Add("Energy.Option", "Temperature");
                                aimLoad.PropertyValues.Add("Energy.Temperature", $"{temperatureValue.ToString(CultureInfo.InvariantCulture)} [C]");
                            }
                        }
                        else
                        {
                            // Outside fluid studies an initial temperature is a body-level
                            // "InitialTemperature". It is only marked for reuse when it covers
                            // every body in the physics region.
                            aimLoad.TypeName = "InitialTemperature";
                            aimLoad.PropertyValues.Add("Magnitude", $"{temperatureValue.ToString(CultureInfo.InvariantCulture)} [C]");
                            var allBodies = ASimFunctionProviderHelpers.AllBodies(modelingAnchor.GetDataReference());
                            var applicableLocations = ASimFunctionProviderHelpers.Intersect(physicsRegionAllComponents, allBodies,
                                                                  modelingAnchor.GetDataReference());
                            if (aimLoad.Location.Equals(applicableLocations))
                            {
                                aimLoad.AttemptToFindExisting = true;
                            }
                        }
                    }
                    else if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Fluid))
                    {
                        // Fluid temperature boundaries are always marked for reuse. The
                        // Energy.Temperature value may follow a time expression.
                        aimLoad.AttemptToFindExisting = true;
                        aimLoad.TypeName = "TemperatureBoundary";
                        aimLoad.PropertyValues.Add("Energy.Option", "Temperature");
                        if (isTimeDependent)
                        {
                            aimLoad.PropertyValues.Add("Energy.Temperature", ConvertTimeTableDataToExpressionString<TemperatureDataWrapper>(timeTableData!, "C", x => x.Value.DegreesCelsius));
                        }
                        else
                        {
                            aimLoad.PropertyValues.Add("Energy.Temperature", $"{inputTemperature!.Value.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]");
                        }
                    }
                    else if (physicsType.HasFlag(Melmedex.Study.Core.Common.PhysicsType.Thermal))
                    {
                        // For thermal, non-fluid physics a temperature becomes a boundary-domain
                        // constraint. Mechanical-only studies leave TypeName unset.
                        aimLoad.TypeName = "TemperatureConstraint";
                        aimLoad.Parent = PhysicsParent.BoundaryDomain;
                        object? magnitudeString = null;
                        if (isTimeDependent)
                        {
                            magnitudeString = ConvertApolloTimeTableToAimTable<TemperatureDataWrapper>(timeTableData!, interpolationType, x => $"{(x.Value.DegreesCelsius.ToString(CultureInfo.InvariantCulture))} [C]");
                        }
                        else
                        {
                            magnitudeString = $"{inputTemperature!.Value.DegreesCelsius.ToString(CultureInfo.InvariantCulture)} [C]";
                        }
                        aimLoad.PropertyValues.Add("Magnitude", magnitudeString);
                    }
                    break;
                // Total pressure always becomes an inlet driven by gauge total pressure, whatever
                // the physics flags are.
                case SolutionItemType.TotalPressure:
                    aimLoad.TypeName = "InletBoundary";
                    aimLoad.Parent = PhysicsParent.Region;
                    aimLoad.PropertyValues.Add("Flow.Option", "Pressure");
                    if (isTimeDependent)
                    {
                        aimLoad.PropertyValues.Add("Flow.Pressure.GaugeTotalPressure", ConvertTimeTableDataToExpressionString<TotalPressureDataWrapper>(timeTableData!, "Pa", x => x.Value.Pascals));
                    }
                    else
                    {
                        var inputTotalPressure = item as TotalPressureWrapper;
                        aimLoad.PropertyValues.Add("Flow.Pressure.GaugeTotalPressure", $"{inputTotalPressure!.Value.Pascals.ToString(CultureInfo.InvariantCulture)} [Pa]");
                    }
                    break;
                // A velocity item becomes an opening boundary with Cartesian velocity components,
                // not an inlet.
                case SolutionItemType.Velocity:
                    aimLoad.TypeName = "OpeningBoundary";
                    aimLoad.Parent = PhysicsParent.Region;
                    aimLoad.PropertyValues.Add("Flow.Option", "Velocity");
                    aimLoad.PropertyValues.Add("Flow.Velocity.Option", "Components");
                    if (isTimeDependent)
                    {
                        var velocityComponent1 = ConvertTimeTableDataToExpressionString<VelocityDataWrapper>(timeTableData!, "m s^-1", x => x.X.MetersPerSecond);
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[0]", velocityComponent1);
                        var velocityComponent2 = ConvertTimeTableDataToExpressionString<VelocityDataWrapper>(timeTableData!, "m s^-1", x => x.Y.MetersPerSecond);
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[1]", velocityComponent2);
                        var velocityComponent3 = ConvertTimeTableDataToExpressionString<VelocityDataWrapper>(timeTableData!, "m s^-1", x => x.Z.MetersPerSecond);
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[2]", velocityComponent3);
                    }
                    else
                    {
                        // A direct cast, unlike the "as" casts elsewhere: a mismatched wrapper
                        // throws InvalidCastException instead of producing null.
                        var inputVelocity = (VelocityWrapper)item;
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[0]", $"{inputVelocity.X.MetersPerSecond.ToString(CultureInfo.InvariantCulture)} [m s^-1]");
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[1]", $"{inputVelocity.Y.MetersPerSecond.ToString(CultureInfo.InvariantCulture)} [m s^-1]");
                        aimLoad.PropertyValues.Add("Flow.Velocity.Components.CartesianVelocityComponents[2]", $"{inputVelocity.Z.MetersPerSecond.ToString(CultureInfo.InvariantCulture)} [m s^-1]");
                    }
                    break;
                case SolutionItemType.Wall:
                    aimLoad.TypeName = "WallBoundary";
                    aimLoad.Parent = PhysicsParent.Region;
                    break;
                // A mass with no remote-source location becomes a distributed mass, and only while
                // the "AIM.DistributedMass" feature is enabled. A mass with exactly one location
                // that is a remote source becomes a point mass.
                case SolutionItemType.Mass:
                    if (!locationsForItem.Any(x => x is RemoteSourceLocationWrapper))
                    {
                        if (Melmedex.Utilities.Features.Current.GetFeatureState("AIM.DistributedMass").IsEnabled)
                        {
                            var inputDistributedMass = item as MassWrapper;
                            aimLoad.TypeName = "DistributedMass";
                            aimLoad.Parent = PhysicsParent.BoundaryDomain;
                            aimLoad.PropertyValues.Add("MassType", "TotalMass");
                            aimLoad.PropertyValues.Add("Mass", $"{inputDistributedMass!.Value.Kilograms.ToString(CultureInfo.InvariantCulture)} [kg]");
                        }
                    }
                    else if (locationsForItem.Count() == 1)
                    {
                        // Several locations that include a remote source fall into neither branch,
                        // and TypeName stays unset.
                        var onlySingleLocation = (locationsForItem.FirstOrDefault()) as RemoteSourceLocationWrapper;
                        if (onlySingleLocation != null)
                        {
                            var point = onlySingleLocation!.Source;
                            if (point != null)
                            {
                                var inputStructuralMass = item as MassWrapper;
                                aimLoad.TypeName = "StructuralMass";
                                aimLoad.Parent = PhysicsParent.BoundaryDomain;
                                // The point mass connects to the remote source's target geometry.
                                // That geometry is resolved and clipped by ConvertLocation just
                                // like the main location.
                                aimLoad.PropertyValues.Add("ConnectingLocation", ConvertLocation(onlySingleLocation!.Targets, physicsRegionAllComponents, modelingAnchor, activeDocument, solutionId));
                                aimLoad.PropertyValues.Add("Mass", $"{inputStructuralMass!.Value.Kilograms.ToString(CultureInfo.InvariantCulture)}" + " [kg]");
                                // The origin is written as a three-element array of the source
                                // point's X, Y and Z.
                                aimLoad.PropertyValues.Add("PointOrigin", new double[] { point!.X, point!.Y, point!.Z });
                            }
                        }
                    }
                    break;
            }

            return aimLoad;
        }

        /// <summary>
        /// Returns a symbolic location only for a single location that covers everything. A global
        /// location gives "AllBodies()". A surface location with both the all-parts and the
        /// all-surfaces marker gives "AllFaces()". Zero locations, several locations or anything
        /// else give null.
        /// </summary>
        public static string? ConvertLocationToLocationExpression(IEnumerable<LocationBase> rhLocations)
        {
            if (rhLocations.Count() != 1)
            {
                return null;
            }
            var rhLocation = rhLocations.First();
            var globalLocationWrapper = rhLocation as GlobalLocationWrapper;
            if (globalLocationWrapper != null)
            {
                return "AllBodies()";
            }
            var surfaceLocationWrapper = rhLocation as SurfaceLocationWrapper;
            if (surfaceLocationWrapper != null && surfaceLocationWrapper.PartId == PartLocationWrapper.AllParts
                && surfaceLocationWrapper.SurfaceId == SurfaceLocationWrapper.AllSurfaces)
            {
                return "AllFaces()";
            }
            return null;
        }

        /// <summary>
        /// Resolves source location wrappers into a LocationSet of the output model. Each wrapper
        /// becomes a location object and then a topology reference. The references' model-manager
        /// IDs are converted to target IDs and collected into a set, which is clipped to the
        /// physics region.
        /// </summary>
        public static LocationSet ConvertLocation(IEnumerable<LocationBase> rhLocations, LocationSet physicsRegionLocationAllComponents, Melmedex.Study.Services.Controls.Modeling.Modeling modelingAnchor,
                                                  IDocument activeDocument, UInt32 solutionId)
        {
            var apolloLocations = new List<IApolloLocation>();
            // Only global, part and surface wrappers are converted. Any other LocationBase
            // subtype, such as a remote source, adds nothing here.
            foreach (var rhLocation in rhLocations)
            {
                if (rhLocation is GlobalLocationWrapper)
                {
                    apolloLocations.Add(new ApolloGlobalLocationWrapper());
                }
                else if (rhLocation is PartLocationWrapper partLocationWrapper)
                {
                    apolloLocations.Add(new ApolloPartLocationWrapper(partLocationWrapper.PartId));
                }
                else if (rhLocation is SurfaceLocationWrapper surfaceLocationWrapper)
                {
                    apolloLocations.Add(new ApolloSurfaceLocationWrapper(surfaceLocationWrapper.PartId, surfaceLocationWrapper.SurfaceId));
                }
            }

            // The active document and solution ID decide which topology the wrappers resolve
            // against.
            var topologyReferences = GetTopologyReferencesFromRhLocations(activeDocument, apolloLocations, solutionId);
            var modelManagerIds = topologyReferences.Select(location => location.ReferenceId).ToList();
            // IDs are translated by the modeling anchor and widened to ulong before the set is
            // built from them.
            var aimIds = modelingAnchor.ConvertModelManagerIdsToAimIds(modelManagerIds);
            var uint64IdList = aimIds.Select(x => (ulong)x).ToList();
            // A null result from CreateLocationSetFromReferenceList becomes an empty set, so the
            // intersection below always receives a set.
            var itemLocationSet = LocationSet.CreateLocationSetFromReferenceList(uint64IdList, modelingAnchor.OutputModel) ?? LocationSet.Empty;

            //get intersection of selection and components
            return ASimFunctionProviderHelpers.Intersect(itemLocationSet, physicsRegionLocationAllComponents,
                modelingAnchor.GetDataReference());
        }

        /// <summary>
        /// Converts material assignments into DTOs. Each named assignment keeps its own location.
        /// The assignment named "Default Material Assignment" gets whatever bodies in the physics
        /// region no other assignment claimed.
        /// </summary>
        public static List<MaterialAssignmentDTO> ConvertMaterialAssignments(IEnumerable<MaterialAssignmentWrapper> materialAssignmentWrappers, LocationSet physicsRegionLocationAllComponents,
                                                                      LocationRepository locationRepo, SolutionWrapper solution, UInt32 solutionId, Melmedex.Study.Services.Controls.Modeling.Modeling modelingAnchor,
                                                                      IDocument activeDocument)
        {
            var result = new List<MaterialAssignmentDTO>();
            // The starting pool is every body in the physics region. Each non-default assignment's
            // location is subtracted from it.
            var allBodies = ASimFunctionProviderHelpers.AllBodies(modelingAnchor.GetDataReference());
            var applicableLocations = ASimFunctionProviderHelpers.Intersect(physicsRegionLocationAllComponents, allBodies,
                                                                  modelingAnchor.GetDataReference());

            MaterialAssignmentDTO? defaultMaterialAssignment = null;
            foreach (var matAssignWrapper in materialAssignmentWrappers)
            {
                var locationsForItem = locationRepo.GetLocationsForItem(matAssignWrapper, solution);
                var location = ConvertLocation(locationsForItem, physicsRegionLocationAllComponents, modelingAnchor, activeDocument, solutionId);

                var xmlLibMatId = matAssignWrapper.MaterialIdentifier as XmlMaterialLibraryIdentifier;
                var matName = xmlLibMatId!.MaterialName;
                // The default assignment is recognised by its exact name. Its location is resolved
                // but not used. If several have this name, the last one is kept.
                if (matAssignWrapper.Name == "Default Material Assignment")
                {
                    defaultMaterialAssignment = new MaterialAssignmentDTO();
                    defaultMaterialAssignment.MaterialName = matName;
                }
                else
                {
                    var matAssignment = new MaterialAssignmentDTO();
                    matAssignment.MaterialName = matName;
                    matAssignment.Location = location;
                    // Subtraction happens for every non-default assignment before the default is
                    // given its location, so the default's share does not depend on where it
                    // appears in the input.
                    applicableLocations = ASimFunctionProviderHelpers.Subtract(
                        applicableLocations, location, modelingAnchor.GetDataReference());

                    result.Add(matAssignment);
                }
            }

            // The default is left out entirely when no default exists or when the other
            // assignments already cover all bodies.
            if (defaultMaterialAssignment != null && !applicableLocations.IsNullOrEmpty())
            {
                defaultMaterialAssignment.Location = applicableLocations;
                result.Add(defaultMaterialAssignment);
            }
            return result;
        }

        /// <summary>
        /// Builds a material DTO: name, state string, optional expansion coefficient, the list of
        /// property models to create and the property values to set. Each property group
        /// contributes only when its properties object is present.
        /// </summary>
        public static MaterialDTO ConvertMaterial(ApolloSolutionDefinitionManaged.Material apolloMaterial)
        {
            var aimMaterial = new MaterialDTO();
            aimMaterial.MaterialName = apolloMaterial.Name;
            aimMaterial.State = ConvertMaterialState(apolloMaterial.State);
            // With no thermal properties the expansion coefficient is null rather than an empty
            // string.
            aimMaterial.ThermalExpansionCoeff = apolloMaterial.ThermalMaterialProps == null ? null : $"{apolloMaterial.ThermalMaterialProps.CoefficientOfThermalExpansion.InverseDegreeCelsius.ToString(CultureInfo.InvariantCulture)} [C^-1]";

            // The create list comes before the value list. Both are keyed by the same state
            // strings, so every set property has a matching created model.
            aimMaterial.CreateContentList = GetCreateContentList(aimMaterial.State, apolloMaterial);

            // The four groups are added in a fixed order: electromagnetic, physical, mechanical,
            // thermal. A missing group adds nothing.
            aimMaterial.SetPropertyList.AddRange(GetSetPropertyList(apolloMaterial.ElectromagneticMaterialProps, aimMaterial.State));
            aimMaterial.SetPropertyList.AddRange(GetSetPropertyList(apolloMaterial.PhysicalMaterialProps, aimMaterial.State));
            aimMaterial.SetPropertyList.AddRange(GetSetPropertyList(apolloMaterial.MechanicalMaterialProps, aimMaterial.State));
            aimMaterial.SetPropertyList.AddRange(GetSetPropertyList(apolloMaterial.ThermalMaterialProps, aimMaterial.State));
            return aimMaterial;
        }

        /// <summary>
        /// Unrecognised states map to an empty string. Callers treat that as "no state" and expand
        /// it to all three states.
        /// </summary>
        private static string ConvertMaterialState(ApolloSolutionDefinitionManaged.MaterialState roadhouseState)
        {
            switch(roadhouseState)
            {
                case ApolloSolutionDefinitionManaged.MaterialState.Gas:
                    return "Gas";
                case ApolloSolutionDefinitionManaged.MaterialState.Liquid:
                    return "Liquid";
                case ApolloSolutionDefinitionManaged.MaterialState.Solid:
                    return "Solid";
                default:
                    return String.Empty;
            }
        }
        
        /// <summary>
        /// Lists the property models to create for each state. An empty state means Solid, Liquid
        /// and Gas. Electrical, elasticity and expansion models apply only to Solid. Viscosity
        /// applies to Liquid and Gas, while density, specific heat and conductivity apply to every
        /// state.
        /// </summary>
        private static List<MaterialCreateContentDTO> GetCreateContentList(string materialState, ApolloSolutionDefinitionManaged.Material apolloMaterial)
        {
            string[] states;
            // For example, an empty state with physical properties gives Density for Solid, Liquid
            // and Gas and Viscosity for Liquid and Gas: five entries.
            if (String.IsNullOrEmpty(materialState))
            {
                states = new string[] { "Solid", "Liquid", "Gas" };
            }
            else
            {
                states = new string[] { materialState };
            }

            List<MaterialCreateContentDTO> outputList = new List<MaterialCreateContentDTO> ();
            if (apolloMaterial.ElectromagneticMaterialProps != null)
            {
                // Removing Liquid and Gas leaves at most Solid. A Liquid or Gas material therefore
                // gets no electrical models.
                foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
                {
                    var tempAimBlock1 = new MaterialCreateContentDTO();
                    tempAimBlock1.Model = "Electrical Conductivity";
                    tempAimBlock1.Definition = null;
                    tempAimBlock1.Behavior = "Isotropic";
                    tempAimBlock1.State = state;
                    outputList.Add(tempAimBlock1);

                    var tempAimBlock2 = new MaterialCreateContentDTO();
                    tempAimBlock2.Model = "Resistivity";
                    tempAimBlock2.Definition = null;
                    tempAimBlock2.Behavior = "Isotropic";
                    tempAimBlock2.State = state;
                    outputList.Add(tempAimBlock2);
                }
            }
            if (apolloMaterial.PhysicalMaterialProps != null)
            {
                foreach (string state in states)
                {
                    var tempAimBlock1 = new MaterialCreateContentDTO();
                    tempAimBlock1.Model = "Density";
                    tempAimBlock1.Definition = null;
                    tempAimBlock1.Behavior = null;
                    tempAimBlock1.State = state;
                    outputList.Add(tempAimBlock1);
                }
                // Removing Solid leaves the fluid states, so a Solid material gets density but no
                // viscosity.
                foreach (string state in states.Except(new string[] { "Solid" }))
                {
                    var tempAimBlock1 = new MaterialCreateContentDTO();
                    tempAimBlock1.Model = "Viscosity";
                    tempAimBlock1.Definition = null;
                    tempAimBlock1.Behavior = null;
                    tempAimBlock1.State = state;
                    outputList.Add(tempAimBlock1);
                }
            }
            if (apolloMaterial.MechanicalMaterialProps != null)
            {
                foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
                {
                    var tempAimBlock = new MaterialCreateContentDTO();
                    tempAimBlock.Model = "Elasticity";
                    tempAimBlock.Definition = null;
                    tempAimBlock.Behavior = "Isotropic";
                    tempAimBlock.State = state;
                    outputList.Add(tempAimBlock);
                }
            }
            if (apolloMaterial.ThermalMaterialProps != null)
            {
                foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
                {
                    var tempAimBlock = new MaterialCreateContentDTO();
                    tempAimBlock.Model = "Coefficient of Thermal Expansion";
                    tempAimBlock.Definition = "Secant";
                    tempAimBlock.Behavior = "Isotropic";
                    tempAimBlock.State = state;
                    outputList.Add(tempAimBlock);
                }
                foreach (string state in states)
                {
                    var tempAimBlock = new MaterialCreateContentDTO();
                    tempAimBlock.Model = "Specific Heat";
                    tempAimBlock.Definition = "Constant Pressure";
                    tempAimBlock.Behavior = null;
                    tempAimBlock.State = state;
                    outputList.Add(tempAimBlock);
                }
                foreach (string state in states)
                {
                    var tempAimBlock = new MaterialCreateContentDTO();
                    tempAimBlock.Model = "Thermal Conductivity";
                    tempAimBlock.Definition = null;
                    tempAimBlock.Behavior = "Isotropic";
                    tempAimBlock.State = state;
                    outputList.Add(tempAimBlock);
                }
            }
            return outputList;
        }

        /// <summary>
        /// Sets the electrical conductivity and its reciprocal, resistivity, for the Solid state
        /// only. Null properties or a non-solid state give an empty list.
        /// </summary>
        private static List<MaterialSetPropertyDTO> GetSetPropertyList(ApolloSolutionDefinitionManaged.ElectromagneticMaterialProperties? emagProps, string materialState)
        {
            string[] states;
            if (String.IsNullOrEmpty(materialState))
            {
                states = new string[] { "Solid", "Liquid", "Gas" };
            }
            else
            {
                states = new string[] { materialState };
            }

            List<MaterialSetPropertyDTO> outputList = new List<MaterialSetPropertyDTO>();
            if (emagProps == null)
            {
                return outputList;
            }

            // Only Solid survives the Except, so this loop runs at most once.
            foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
            {
                double conductivity = emagProps.Conductivity.SiemensPerMeter;
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".IsotropicElectricalConductivity.Value";
                tempAimBlock1.Value = emagProps.Conductivity.SiemensPerMeter.ToString(CultureInfo.InvariantCulture) + " [S m^-1]";
                outputList.Add(tempAimBlock1);

                var tempAimBlock2 = new MaterialSetPropertyDTO();
                tempAimBlock2.Property = state + ".IsotropicResistivity.Magnitude";
                // Resistivity is computed as 1 / conductivity. For example, 4 S m^-1 gives "0.25
                // [ohm m]".
                tempAimBlock2.Value = (1.0 / conductivity).ToString(CultureInfo.InvariantCulture) + " [ohm m]";
                outputList.Add(tempAimBlock2);
            }

            return outputList;
        }

        /// <summary>
        /// Density is set for every state in play, viscosity only for the non-solid ones. The
        /// property paths are the state name followed by the property path.
        /// </summary>
        private static List<MaterialSetPropertyDTO> GetSetPropertyList(ApolloSolutionDefinitionManaged.PhysicalMaterialProperties? physicalProps, string materialState)
        {
            string[] states;
            if (String.IsNullOrEmpty(materialState))
            {
                states = new string[] { "Solid", "Liquid", "Gas" };
            }
            else
            {
                states = new string[] { materialState };
            }

            List<MaterialSetPropertyDTO> outputList = new List<MaterialSetPropertyDTO>();
            if (physicalProps == null)
            {
                return outputList;
            }

            foreach (string state in states)
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".Density.Magnitude";
                tempAimBlock1.Value = physicalProps.Density.KilogramsPerCubicMeter.ToString(CultureInfo.InvariantCulture) + " [kg m^-3]";
                outputList.Add(tempAimBlock1);
            }
            // For example, state "Gas" gives "Gas.Density.Magnitude" and
            // "Gas.Viscosity.Magnitude".
            foreach (string state in states.Except(new string[] { "Solid" }))
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".Viscosity.Magnitude";
                tempAimBlock1.Value = physicalProps.Viscosity.PascalSeconds.ToString(CultureInfo.InvariantCulture) + " [Pa s]";
                outputList.Add(tempAimBlock1);
            }

            return outputList;
        }

        /// <summary>
        /// Poisson's ratio, without a unit, and Young's modulus in pascals, set for the Solid state
        /// only.
        /// </summary>
        private static List<MaterialSetPropertyDTO> GetSetPropertyList(ApolloSolutionDefinitionManaged.MechanicalMaterialProperties? mechProps, string materialState)
        {
            string[] states;
            if (String.IsNullOrEmpty(materialState))
            {
                states = new string[] { "Solid", "Liquid", "Gas" };
            }
            else
            {
                states = new string[] { materialState };
            }

            List<MaterialSetPropertyDTO> outputList = new List<MaterialSetPropertyDTO>();
            if (mechProps == null)
            {
                return outputList;
            }

            // Both loops filter to Solid alone, so a Liquid or Gas material with mechanical
            // properties gets no entries.
            foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".IsotropicElasticity.Magnitude.PoissonsRatio";
                tempAimBlock1.Value = mechProps.PoissonsRatio.ToString(CultureInfo.InvariantCulture);
                outputList.Add(tempAimBlock1);
            }
            foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".IsotropicElasticity.Magnitude.YoungsModulus";
                tempAimBlock1.Value = mechProps.YoungsModulus.Pascals.ToString(CultureInfo.InvariantCulture) + " [Pa]";
                outputList.Add(tempAimBlock1);
            }

            return outputList;
        }

        /// <summary>
        /// The secant expansion coefficient is set for Solid only. Specific heat and thermal
        /// conductivity are set for every state in play.
        /// </summary>
        private static List<MaterialSetPropertyDTO> GetSetPropertyList(ApolloSolutionDefinitionManaged.ThermalMaterialProperties? thermalProps, string materialState)
        {
            string[] states;
            if (String.IsNullOrEmpty(materialState))
            {
                states = new string[] { "Solid", "Liquid", "Gas" };
            }
            else
            {
                states = new string[] { materialState };
            }

            List<MaterialSetPropertyDTO> outputList = new List<MaterialSetPropertyDTO>();
            if (thermalProps == null)
            {
                return outputList;
            }

            // The expansion coefficient is written in C^-1, matching the ThermalExpansionCoeff
            // string built in ConvertMaterial.
            foreach (string state in states.Except(new string[] { "Liquid", "Gas" }))
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".IsotropicSecantCoefficientofThermalExpansion.Magnitude";
                tempAimBlock1.Value = thermalProps.CoefficientOfThermalExpansion.InverseDegreeCelsius.ToString(CultureInfo.InvariantCulture) + " [C^-1]";
                outputList.Add(tempAimBlock1);
            }
            foreach (string state in states)
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".SpecificHeatConstantPressure.Magnitude";
                tempAimBlock1.Value = thermalProps.SpecificHeat.JoulesPerKilogramKelvin.ToString(CultureInfo.InvariantCulture) + " [J kg^-1 K^-1]";
                outputList.Add(tempAimBlock1);
            }
            foreach (string state in states)
            {
                var tempAimBlock1 = new MaterialSetPropertyDTO();
                tempAimBlock1.Property = state + ".IsotropicThermalConductivity.Magnitude";
                tempAimBlock1.Value = thermalProps.ThermalConductivity.WattsPerMeterKelvin.ToString(CultureInfo.InvariantCulture) + " [W m^-1 K^-1]";
                outputList.Add(tempAimBlock1);
            }

            return outputList;
        }



        /// <summary>
        /// Euclidean length of a vector. For example, (3, 4, 0) gives 5.
        /// </summary>
        private static double CalculateMagnitude(double x, double y, double z)
        {
            return Math.Sqrt((x * x) + (y * y) + (z * z));
        }

        /// <summary>
        /// A degree of freedom counts as free only when its value is exactly double.MaxValue. Any
        /// finite value, including zero, is a prescribed value.
        /// </summary>
        private static bool IsFree(double value)
        {
            return value == double.MaxValue;
        }

        /// <summary>
        /// Chains strings that already contain their units into one conditional expression. Each
        /// value holds until the time of the next entry, and the first entry's own time is never
        /// written. An empty table gives an empty string.
        /// </summary>
        private static string ConvertTimeTableDataToExpressionString(Dictionary<double, string> timeTableData)
        {
            string result = String.Empty;
            bool first = true;
            int finalSectionLength = 0;
            foreach (var timeValuePair in timeTableData)
            {
                // Every section ends with this open condition. The next entry fills in its time,
                // and the last dangling one is cut off below.
                var sectionTemplateString = " if (Time < ";
                finalSectionLength = sectionTemplateString.Length;
                if (first == true)
                {
                    // The first value opens the chain. For example, "1 [m s^-1] if (Time < ".
                    result = timeValuePair.Value + sectionTemplateString;
                    first = false;
                }
                else
                {
                    // For example, after {0: "a", 5: "b", 10: "c"} the result is "a if (Time < 5
                    // [s]) else b if (Time < 10 [s]) else c if (Time < ".
                    result = result + timeValuePair.Key.ToString(CultureInfo.InvariantCulture) + " [s]) else " + timeValuePair.Value + sectionTemplateString;
                }
            }
            // Removes the trailing " if (Time < ", so the last value becomes the unconditional
            // else branch. With no entries the length is zero and nothing is removed.
            result = result.Substring(0, result.Length - finalSectionLength);
            return result;
        }

        /// <summary>
        /// Same chaining as the string overload, but each value is pulled out of a typed data entry
        /// and given the unit suffix here. For example, {0: 10, 5: 20} with unit "C" gives "10 [C]
        /// if (Time &lt; 5 [s]) else 20 [C]".
        /// </summary>
        private static string ConvertTimeTableDataToExpressionString<T>(Dictionary<double, IDataDefinition> timeTableData, string targetUnitString, Func<T, double> extractValue) where T : IDataDefinition
        {
            // An empty unit string adds no suffix, so unitless quantities such as emissivity are
            // written as bare numbers.
            string targetUnitPostfix = targetUnitString;
            if (!String.IsNullOrEmpty(targetUnitPostfix))
            {
                targetUnitPostfix = " [" + targetUnitPostfix + "]";
            }
            string result = String.Empty;
            bool first = true;
            int finalSectionLength = 0;
            var sectionTemplateString = " if (Time < ";
            foreach (var timeValuePair in timeTableData)
            {
                // Each table value is cast to T. The table must hold only the data type the
                // selector expects.
                var raw = extractValue((T)timeValuePair.Value);
                var asString = raw.ToString(CultureInfo.InvariantCulture) + targetUnitPostfix;
                finalSectionLength = sectionTemplateString.Length;
                if (first == true)
                {
                    result = asString + sectionTemplateString;
                    first = false;
                }
                else
                {
                    result = result + timeValuePair.Key.ToString(CultureInfo.InvariantCulture) + " [s]) else " + asString + sectionTemplateString;
                }
            }
            result = result.Substring(0, result.Length - finalSectionLength);
            return result;
        }
        
        /// <summary>
        /// Builds the three Cartesian swirl velocity strings for each time entry. It uses the same
        /// normal-plus-rotation formula as the steady swirl branch, keyed by the same times.
        /// </summary>
        private static Dictionary<double, Tuple<string, string, string>> GetAimVelocitiesFromSwirlInletTimeTableData(Dictionary<double, IDataDefinition> timeTableData, Melmedex.Libraries.MathObjects.Vector3D normal)
        {
            var result = new Dictionary<double, Tuple<string, string, string>>();
            foreach (var kvp in timeTableData)
            {
                var typedValue = kvp.Value as SwirlInletDataWrapper;

                // The normal speed scales the already reversed unit normal passed in by the
                // caller. The rotational part is written symbolically in Position so the target
                // evaluates it per point.
                var normalCartesianComponent = typedValue!.Velocity.MetersPerSecond;
                var cartesianComponent1 = FormattableString.Invariant($"{(normalCartesianComponent * normal.X)} [m s^-1] + {typedValue.Y.RadiansPerSecond} [s^-1] * Position.z - {typedValue.Z.RadiansPerSecond} [s^-1] * Position.y");
                var cartesianComponent2 = FormattableString.Invariant($"{(normalCartesianComponent * normal.Y)} [m s^-1] + {typedValue.Z.RadiansPerSecond} [s^-1] * Position.x - {typedValue.X.RadiansPerSecond} [s^-1] * Position.z");
                var cartesianComponent3 = FormattableString.Invariant($"{(normalCartesianComponent * normal.Z)} [m s^-1] + {typedValue.X.RadiansPerSecond} [s^-1] * Position.y - {typedValue.Y.RadiansPerSecond} [s^-1] * Position.x");
                result[kvp.Key] = new Tuple<string, string, string>(cartesianComponent1, cartesianComponent2, cartesianComponent3);
            }
            return result;
        }

        /// <summary>
        /// True only for a timeable Temperature item that the time manager marks as an initial
        /// condition. Any other item type, or a non-timeable temperature, is false.
        /// </summary>
        public static bool IsInitialTemperature(SolutionItemWrapper item, TimedObjectsManagerWrapper timeManager)
        {
            if (item.ItemType != SolutionItemType.Temperature)
            {
                return false;
            }
            // A Temperature item that is not timeable cannot be an initial condition, so it is
            // always handled as a boundary temperature.
            var timedItem = item as ITimeableObjectWrapper;
            if (timedItem == null)
            {
                return false;
            }
            return timeManager.IsInitialCondition(timedItem);
        }
        
        /// <summary>
        /// Converts a time table into a dictionary from "t [s]" to value string. For Step
        /// interpolation, before each value after the first it adds a point just earlier than t
        /// that still holds the previous value, so linear evaluation reproduces a step.
        /// </summary>
        private static Dictionary<string, string> ConvertApolloTimeTableToAimTable<T>(Dictionary<double, IDataDefinition>? apolloTimeTable, InterpolationType interpolationType, Func<T, string> extractValueStringWithUnit) where T : IDataDefinition
        {
            var result = new Dictionary<string, string>();
            double? lastIterTime = null;
            string? lastIterValueString = null;
            // Keys are written as "t [s]" strings, and insertion follows the source table's
            // enumeration order.
            foreach (var kvp in apolloTimeTable)
            {
                var iterValue = (T)kvp.Value;
                var iterTime = kvp.Key;
                var iterValueString = extractValueStringWithUnit(iterValue);
                // The first entry has no previous value, so it never gets a step point before it.
                if (interpolationType == InterpolationType.Step && lastIterValueString != null)
                {
                    // The step offset scales with the magnitude of the time, 1e-10 ×
                    // 10^floor(log10 t). For t = 2 it is 1e-10, and for t = 250 it is 1e-8.
                    var scaleFactor = Math.Floor(Math.Log10(iterTime));
                    var stepDiff = 1e-10 * Math.Pow(10, scaleFactor);
                    // The step point is only added when the gap from the previous time is larger
                    // than the offset, so very close times keep just their own entries.
                    if (iterTime - lastIterTime > stepDiff)
                    {
                        // For example, entries at 0 and 2 with Step interpolation give "0 [s]",
                        // "1.9999999999 [s]" holding the value at time 0, and then "2 [s]".
                        result.Add((iterTime - stepDiff).ToString(CultureInfo.InvariantCulture) + " [s]", lastIterValueString);
                    }
                }
                result.Add(iterTime.ToString(CultureInfo.InvariantCulture) + " [s]", iterValueString);
                lastIterValueString = iterValueString;
                lastIterTime = iterTime;
            }
            return result;
        }
    }
}
