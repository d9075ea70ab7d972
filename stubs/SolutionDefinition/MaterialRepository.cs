// Stand-in for the solver-definition reader's material library: reads SolutionMaterials.xml, a plain
// XML file of the stand-in's own:
//
//   <Materials>
//     <Material name="Structural Steel" state="Solid">       state: Solid, Liquid, Gas or absent (unknown)
//       <Mechanical YoungsModulus="2e11" PoissonsRatio="0.3"/>
//       <Thermal CoefficientOfThermalExpansion="1.2e-5" SpecificHeat="434" ThermalConductivity="60.5"/>
//       <Physical Density="7850" Viscosity="0"/>
//       <Electromagnetic Conductivity="4e6"/>
//     </Material>
//     <Link name="Library link"/>                             any other element: a MaterialBase that is not a Material
//   </Materials>
//
//   Each property group is optional; values are numbers with '.' in SI units (Pa, 1/C, J/(kg K),
//   W/(m K), kg/m^3, Pa s, S/m).
using System.Collections.Generic;
using System.Xml.Linq;
using UnitsNet;

namespace ApolloSolutionDefinitionManaged
{
    public class MaterialRepository
    {
        private readonly List<MaterialBase> _materials = new List<MaterialBase>();

        public MaterialRepository(string materialsFileName)
        {
            foreach (var element in XDocument.Load(materialsFileName).Root.Elements())
            {
                var name = (string)element.Attribute("name");
                if (element.Name.LocalName != "Material")
                {
                    _materials.Add(new MaterialBase { Name = name });
                    continue;
                }
                var state = (string)element.Attribute("state");
                var material = new Material { Name = name, State = state == null ? MaterialState.Unknown : System.Enum.Parse<MaterialState>(state) };
                foreach (var group in element.Elements())
                {
                    var property = typeof(Material).GetProperty(group.Name.LocalName + "MaterialProps");
                    var props = System.Activator.CreateInstance(property.PropertyType);
                    foreach (var attribute in group.Attributes())
                    {
                        SolutionDefinitionValues.Set(props, attribute.Name.LocalName, attribute.Value);
                    }
                    property.SetValue(material, props);
                }
                _materials.Add(material);
            }
        }

        public IEnumerable<MaterialBase> GetAllMaterials()
        {
            return _materials;
        }
    }

    public class MaterialBase
    {
        public string Name { get; internal set; }
    }

    public class Material : MaterialBase
    {
        public MaterialState State { get; internal set; }

        public ThermalMaterialProperties ThermalMaterialProps { get; internal set; }

        public ElectromagneticMaterialProperties ElectromagneticMaterialProps { get; internal set; }

        public PhysicalMaterialProperties PhysicalMaterialProps { get; internal set; }

        public MechanicalMaterialProperties MechanicalMaterialProps { get; internal set; }
    }

    public enum MaterialState
    {
        Unknown,
        Solid,
        Liquid,
        Gas
    }

    public class ThermalMaterialProperties
    {
        public CoefficientOfThermalExpansion CoefficientOfThermalExpansion { get; internal set; }
        public SpecificEntropy SpecificHeat { get; internal set; }
        public ThermalConductivity ThermalConductivity { get; internal set; }
    }

    public class ElectromagneticMaterialProperties
    {
        public ElectricConductivity Conductivity { get; internal set; }
    }

    public class PhysicalMaterialProperties
    {
        public Density Density { get; internal set; }
        public DynamicViscosity Viscosity { get; internal set; }
    }

    public class MechanicalMaterialProperties
    {
        public Pressure YoungsModulus { get; internal set; }
        public double PoissonsRatio { get; internal set; }
    }
}
