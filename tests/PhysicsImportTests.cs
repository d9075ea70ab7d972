/*
 * Exercises the import of physics results saved inside a document. A document carrying a zipped
 * solution definition and materials file is opened as a Geometry task.
 * Modeling.PublishDiscoveryPhysicsDataToModel is run on it, and the printed solutions, boundaries,
 * material assignments and material definitions are checked. One shared run is computed lazily and
 * read by several facts, each checking one mapping rule. Rules needing no editor topology are
 * called directly on the internal mapper through reflection, using repositories read from temp
 * text files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ApolloSolutionDefinitionManaged;
using Melmedex.Study.Core.Common;
using SpaceClaim;
using Xunit;
using static Tests.ExampleRun;

namespace Tests
{
    public class PhysicsImportTests
    {
        /// <summary>
        /// One solid material with mechanical and thermal properties, used as the materials file of
        /// the import documents.
        /// </summary>
        const string Steel = """
            <Materials><Material name="Steel" state="Solid"><Mechanical YoungsModulus="2e11" PoissonsRatio="0.3"/>
            <Thermal CoefficientOfThermalExpansion="1.2e-5" SpecificHeat="434" ThermalConductivity="60.5"/></Material></Materials>
            """;

        // Under a locale whose decimal separator is a comma, the written values must keep their point.
        static string Import(string path, string more = "") => Run(new Dictionary<string, string> { ["LC_ALL"] = "de_DE.UTF-8" },
            $"task Geometry {path}\nModeling.PublishDiscoveryPhysicsDataToModel ModelingAnchor=@2 FilePath={path}\nshow @2\n" + more,
            "--feature", "AIM.Modeling.InitializeOnStartup");

        // Two bodies (1: faces 11, 12; 2: faces 21, 22, model ids 1-3 and 4-6); solutions end time, domain.
        static string Document(string db, string materials, params (double end, int[] domain)[] solutions)
        {
            // Solution ids are 1-based, so "solution n" in the definition text matches the nth
            // tuple's end time and domain of body ids.
            var description = Fixtures.TwoBodies();
            for (int i = 0; i < solutions.Length; i++)
            {
                description.Solutions.Add(new SolutionDescription { Id = (uint)i + 1, EndTime = solutions[i].end, Domain = solutions[i].domain.ToList() });
            }
            return Fixtures.WithResults(description, db, materials);
        }

        // The printed boundary named displayText, from its TypeName to the end of its PropertyValues.
        static string Boundary(string output, string displayText)
        {
            // The lazy .*? stops at the first "})", which closes the PropertyValues.
            // "DisplayText=" before the name and the comma after it keep "Swirl" from matching
            // "TimedSwirl".
            var match = Regex.Match(output, @"BoundaryDTO\((TypeName=[^,]*, DisplayText=" + Regex.Escape(displayText) + @",.*?\})\)");
            Assert.True(match.Success, displayText + " not in " + output);
            return match.Groups[1].Value;
        }

        /// <summary>
        /// End time for solutions that are not transient. The output shows it as SolutionEndTime=0,
        /// as for Structural and Steady.
        /// </summary>
        const double None = double.MaxValue;

        // One run: the command on a document of four solutions, for the command and the rules
        // that need the editor's topology.
        static readonly Lazy<string> Output = new Lazy<string>(() => Import(Document("""
            solution 1; name=Structural; type=Static; behavior=Static
            item FixedSupport; name=Support 1
            location surface 1 12
            item Force; name=Force 1; X=0; Y=-100; Z=2.5
            location surface 1 11
            item Pressure; name=Pressure 1; Value=5000
            location surface 1 11
            item ElectricCurrent; name=Current; Value=1.5
            location surface 1 11
            item RemoteForce; name=Remote; X=0.5; Y=0; Z=-2.25; Origin=0,0,0
            location surface 1 12
            item MaterialAssignment; name=Plate steel; material=Steel
            location part 1
            item MaterialAssignment; name=Default Material Assignment; material=Steel
            location global
            solution 2; name=Flow; type=Fluid; behavior=Transient
            item HeatFlow; name=Heater; Value=100; interpolation=Linear
            location surface 2 21
            time 0; Value=100
            time 5; Value=200
            item MassFlow; name=Out; Value=-0.2
            location surface 2 22
            time 0; Value=-0.2
            time 4; Value=-0.3
            item MassFlow; name=Mixed; Value=0
            location surface 2 21
            time 0; Value=0.1
            time 2; Value=-0.1
            item MassFlow; name=Zeros; Value=0
            location surface 2 22
            time 3; Value=0
            time 0; Value=0
            item HeatFlux; name=ZeroTable; Value=0
            location surface 2 22
            time 0; Value=0
            item SwirlInlet; name=TimedSwirl; Velocity=0; X=0; Y=0; Z=0
            location surface 2 21
            time 0; Velocity=0; X=0.5; Y=0; Z=0
            time 2.5; Velocity=0; X=0; Y=1.5; Z=0
            solution 3; name=Heat; type=HeatTransfer; behavior=Transient
            item HeatFlow; name=StepFlow; Value=1; interpolation=Step
            location surface 1 11
            time 0; Value=100
            time 5; Value=200
            time 250; Value=300
            item HeatFlux; name=LinearFlux; Value=1; interpolation=Linear
            location surface 1 12
            time 0; Value=10
            time 5; Value=20
            item MaterialAssignment; name=Default Material Assignment; material=Steel
            location global
            item MaterialAssignment; name=Pipe; material=Steel
            location part 2
            solution 4; name=Steady; type=Fluid; behavior=Steady
            item MassFlow; name=In; Value=0.5
            location surface 2 21
            item MassFlow; name=OutFlow; Value=-0.2
            location surface 2 22
            item HeatFlux; name=NoFlux; Value=0
            location surface 2 21
            item SwirlInlet; name=Swirl; Velocity=0; X=0.5; Y=0.25; Z=2
            location surface 2 21
            item MaterialAssignment; name=All pipe; material=Steel
            location part 2
            item MaterialAssignment; name=Default Material Assignment; material=Steel
            location global
            """, Steel, (None, new[] { 1, 2 }), (10, new[] { 2 }), (None, new[] { 1, 2 }), (None, new[] { 2 }))));

        [Fact]
        public void ImportFillsSolutionsBoundariesAssignmentsAndMaterialsOnce()
        {
            string output = Output.Value;
            // A domain of bodies 1 and 2 becomes model ids [1, 4], each body's first id. Flow is
            // Fluid with a heat item, so it is also Thermal.
            Assert.Contains("SolutionName=Structural, SolutionEndTime=0, CalculationType=Static, PhysicsType=Mechanical, PhysicsRegionLocation=[1, 4]", output);
            Assert.Contains("SolutionName=Flow, SolutionEndTime=10, CalculationType=Transient, PhysicsType=Fluid, Thermal, PhysicsRegionLocation=[4]", output);
            // Face 12 maps to model id 3 and face 11 to 2, following body 1's ids 1-3.
            Assert.Equal("TypeName=Support, DisplayText=Support 1, Parent=BoundaryDomain, Location=[3], LocationExpression=null, AttemptToFindExisting=False, PropertyValues={SupportType: Fixed}", Boundary(output, "Support 1"));
            Assert.EndsWith("Component2: -100 [N], Vector.VectorByComponents.Component3: 2.5 [N]}", Boundary(output, "Force 1"));
            Assert.EndsWith("Location=[2], LocationExpression=null, AttemptToFindExisting=False, PropertyValues={Magnitude: 5000 [Pa]}", Boundary(output, "Pressure 1"));
            Assert.EndsWith("{Magnitude: 1.5 [A]}", Boundary(output, "Current"));
            Assert.Contains("Component1: 0.5 [N], Vector.VectorByComponents.Component2: 0 [N], Vector.VectorByComponents.Component3: -2.25 [N]", Boundary(output, "Remote"));
            // In the fluid solution a two-point table becomes a switch at 5 s, even with Linear
            // interpolation.
            Assert.EndsWith("Energy.HeatFlow: 100 [W] if (Time < 5 [s]) else 200 [W]}", Boundary(output, "Heater"));
            // In Structural, Plate steel takes body 1 ([1]) and the default assignment takes the
            // remaining body 2 ([4]).
            Assert.Contains("MaterialAssignments=[MaterialAssignmentDTO(MaterialName=Steel, Location=[1]), MaterialAssignmentDTO(MaterialName=Steel, Location=[4])]), IndividualPhysicsData(SolutionName=Flow", output);
            // Steel is defined once although assigned in several solutions. 1.2E-05 keeps its
            // decimal point under the German locale.
            Assert.Single(Regex.Matches(output, @"MaterialDTO\(MaterialName=Steel, State=Solid, ThermalExpansionCoeff=1.2E-05 \[C\^-1\]"));
            Assert.Contains("editor: CompleteLiveTransfer()", output);
        }

        [Fact]
        public void ImportWithoutResultsAddsNothingAndANonMaterialFailsWithItsMessage()
        {
            // The materials file holds a Link element instead of a Material.
            string link = Document("solution 1; name=S; type=Static; behavior=Static", "<Materials><Link name=\"Library link\"/></Materials>", (None, new[] { 1 }));
            string output = Import(Fixtures.Write(Fixtures.TwoBodies()), $"Modeling.PublishDiscoveryPhysicsDataToModel ModelingAnchor=@2 FilePath={link}\n");

            // The first import, on a part without results, yields empty physics data and no
            // materials.
            Assert.Contains("PhysicsOutput=PhysicsOutput(TempDirectory=null, PhysicsData=[], MaterialDefinitions=[])", output);
            Assert.Contains("failed: MaterialBase Library link is not of type Material so its transfer is unsupported.", output);
            Assert.Contains("editor: CompleteLiveTransfer()", output);
        }

        [Fact]
        public void StepTimeTablesGetAKeyJustBeforeEachChangeAndLinearOnesDoNot()
        {
            // Step tables gain a key just before each change that holds the old value:
            // 4.9999999999 before 5, and 249.99999999 before 250.
            Assert.Matches(@"^TypeName=HeatFlow, .*PropertyValues=\{Magnitude: \{0 \[s\]: 100 \[W\], 4\.9999999999 \[s\]: 100 \[W\], 5 \[s\]: 200 \[W\], 249\.99999999 \[s\]: 200 \[W\], 250 \[s\]: 300 \[W\]\}\}$", Boundary(Output.Value, "StepFlow"));
            // Linear tables keep only their own points.
            Assert.EndsWith("{Magnitude: {0 [s]: 10 [W m^-2], 5 [s]: 20 [W m^-2]}}", Boundary(Output.Value, "LinearFlux"));
        }

        [Fact]
        public void SwirlRotationIsTheRateCrossedWithThePositionInEachComponentAndTimeEntry()
        {
            string swirl = Boundary(Output.Value, "Swirl");
            // The rate (0.5, 0.25, 2) crossed with the position gives x: 0.25·z − 2·y, y: 2·x −
            // 0.5·z, and z: 0.5·y − 0.25·x.
            Assert.Contains("[m s^-1] + 0.25 [s^-1] * Position.z - 2 [s^-1] * Position.y, ", swirl);
            Assert.Contains("[m s^-1] + 2 [s^-1] * Position.x - 0.5 [s^-1] * Position.z, ", swirl);
            Assert.EndsWith("[m s^-1] + 0.5 [s^-1] * Position.y - 0.25 [s^-1] * Position.x}", swirl);
            // In the z component, rate (0.5, 0, 0) gives 0.5·y − 0·x before 2.5 s, and rate (0,
            // 1.5, 0) gives 0·y − 1.5·x after.
            Assert.Matches(@"\[2\]: \S+ \[m s\^-1\] \+ 0.5 \[s\^-1\] \* Position.y - 0 \[s\^-1\] \* Position.x if \(Time < 2.5 \[s\]\) else \S+ \[m s\^-1\] \+ 0 \[s\^-1\] \* Position.y - 1.5 \[s\^-1\] \* Position.x}$",
                Boundary(Output.Value, "TimedSwirl"));
        }

        [Fact]
        public void MassFlowSignChoosesInletOrOutletAndZeroHeatFluxIsInsulatedOnlyWhenSteady()
        {
            Assert.Contains("SolutionName=Steady, SolutionEndTime=0, CalculationType=Steady, PhysicsType=Fluid, Thermal", Output.Value);
            // Positive flow becomes an inlet on face 21 (model id 5). Negative flow becomes an
            // outlet with the magnitude 0.2.
            Assert.Matches(@"^TypeName=InletBoundary, .*Location=\[5\], .*MassFlowRate: 0.5 \[kg s\^-1\]}$", Boundary(Output.Value, "In"));
            Assert.Matches(@"^TypeName=OutletBoundary.*MassFlowRate: 0.2 \[kg s\^-1\]}$", Boundary(Output.Value, "OutFlow"));
            // Mixed changes sign from 0.1 to −0.1, so it becomes an Error boundary.
            Assert.StartsWith("TypeName=Error,", Boundary(Output.Value, "Mixed"));
            // All-zero flow counts as inlet. The times 3 and 0 are sorted, so the switch happens
            // at 3 s.
            Assert.Matches(@"^TypeName=InletBoundary.*MassFlowRate: 0 \[kg s\^-1\] if \(Time < 3 \[s\]\) else 0 \[kg s\^-1\]}$", Boundary(Output.Value, "Zeros"));
            // A zero flux is Insulated in the steady solution. The all-zero table in transient
            // Flow stays a HeatFlux of 0.
            Assert.EndsWith("{Energy.Option: Insulated}", Boundary(Output.Value, "NoFlux"));
            Assert.EndsWith("{Energy.Option: HeatFlux, Energy.HeatFlux: 0 [W m^-2]}", Boundary(Output.Value, "ZeroTable"));
        }

        [Fact]
        public void DefaultAssignmentTakesTheBodiesLeftWhateverItsOrderAndIsDroppedWhenNoneAre()
        {
            // This shows Heat, the solution just before Steady. Pipe takes [4], and the default,
            // listed first in the text, still takes the remaining body 1.
            Assert.Contains("MaterialAssignments=[MaterialAssignmentDTO(MaterialName=Steel, Location=[4]), MaterialAssignmentDTO(MaterialName=Steel, Location=[1])]), IndividualPhysicsData(SolutionName=Steady", Output.Value);
            // In Steady, All pipe covers its only body, so the default assignment is dropped.
            Assert.Contains("MaterialAssignments=[MaterialAssignmentDTO(MaterialName=Steel, Location=[4])])], MaterialDefinitions", Output.Value);
        }

        // LiveToAimMapper is internal: its rules are called by reflection on wrappers read from a file.
        static object Mapper(string method, params object[] args)
        {
            // GetMethod without binding flags finds public methods only, and Invoke with a null
            // target calls a static one.
            var type = typeof(Melmedex.Modeling.Core.Addin).Assembly.GetType("Melmedex.Modeling.Core.LiveToAimMapper");
            try
            {
                return type.GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws see the mapper's
                // ArgumentException instead of TargetInvocationException.
                throw e.InnerException;
            }
        }

        static string Temp(string text)
        {
            string path = TempPath("file");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void CalculationAndPhysicsTypeFollowSolutionTypeBehaviourAndItems()
        {
            var context = new SolutionDefinitionRepositoryContext(Temp("""
                solution 1; name=A; type=Static; behavior=Transient
                solution 2; name=B; type=Modal; behavior=Transient
                solution 3; name=C; type=Fluid; behavior=Transient
                item Temperature; name=T0; Value=20; initial=true
                solution 4; name=D; type=Fluid; behavior=Transient
                item Temperature; name=T1; Value=20
                solution 5; name=E; type=ElectricConduction,HeatTransfer; behavior=Steady
                solution 6; name=F; type=0; behavior=Steady
                """));
            var solutions = context.SolutionRepo.GetAllSolutions().ToList();
            string Convert(int index, bool fluidTransientAllowed)
            {
                // The mapper takes the solution, its item repository, the fluid-transient flag and
                // the time manager, and returns a calculation/physics pair.
                var pair = (Tuple<CalculationType, PhysicsType>)Mapper("ConvertCalculationAndPhysicsType", solutions[index], context.SolutionItemRepo, fluidTransientAllowed, context.TimeManager);
                return $"{pair.Item1}/{pair.Item2}";
            }

            // Static with Transient behaviour becomes Transient/Mechanical, while Modal keeps its
            // own type.
            Assert.Equal("Transient/Mechanical", Convert(0, false));
            Assert.Equal("Modal/Mechanical", Convert(1, true));
            Assert.Equal("Transient/Fluid", Convert(2, true));
            // A transient fluid solution stays transient only when allowed and becomes Steady
            // otherwise.
            Assert.Equal("Steady/Fluid", Convert(2, false));
            // A non-initial Temperature item adds Thermal, which C's initial one does not.
            Assert.Equal("Transient/Fluid, Thermal", Convert(3, true));
            Assert.Equal("Steady/Electric, Thermal", Convert(4, false));
            // Type 0 cannot be mapped and throws with this message.
            Assert.Equal("Unable to convert to appropriate PhysicsType", Assert.Throws<ArgumentException>(() => Convert(5, true)).Message);
        }

        [Fact]
        public void MaterialStatesLimitWhichModelsAndPropertiesAreWritten()
        {
            var materials = new MaterialRepository(Temp("""
                <Materials>
                <Material name="Air" state="Gas"><Physical Density="1.2" Viscosity="1.8e-5"/><Mechanical YoungsModulus="1" PoissonsRatio="0.1"/></Material>
                <Material name="Any"><Physical Density="1000" Viscosity="0.001"/><Mechanical YoungsModulus="1" PoissonsRatio="0.1"/></Material>
                </Materials>
                """)).GetAllMaterials().Cast<Material>().ToList();
            string Describe(Material material)
            {
                var dto = (MaterialDTO)Mapper("ConvertMaterial", material);
                // Produces state | models created | properties set, so the material's state, the
                // model order and the property order are all checked.
                return $"{dto.State}|" + string.Join(", ", dto.CreateContentList.Select(c => $"{c.State} {c.Model}"))
                    + "|" + string.Join(", ", dto.SetPropertyList.Select(p => $"{p.Property}={p.Value}"));
            }

            // A gas material gets only gas models; its mechanical data is not written.
            Assert.Equal("Gas|Gas Density, Gas Viscosity|Gas.Density.Magnitude=1.2 [kg m^-3], Gas.Viscosity.Magnitude=1.8E-05 [Pa s]", Describe(materials[0]));
            // With no state, density is written for all three states, viscosity for liquid and
            // gas, and elasticity for solid.
            Assert.Equal("|Solid Density, Liquid Density, Gas Density, Liquid Viscosity, Gas Viscosity, Solid Elasticity|Solid.Density.Magnitude=1000 [kg m^-3], "
                + "Liquid.Density.Magnitude=1000 [kg m^-3], Gas.Density.Magnitude=1000 [kg m^-3], Liquid.Viscosity.Magnitude=0.001 [Pa s], Gas.Viscosity.Magnitude=0.001 [Pa s], "
                + "Solid.IsotropicElasticity.Magnitude.PoissonsRatio=0.1, Solid.IsotropicElasticity.Magnitude.YoungsModulus=1 [Pa]", Describe(materials[1]));
        }
    }
}
