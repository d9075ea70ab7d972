// Stand-in for the host framework's units service: the user's unit system, the length and angle
// units of a few unit systems, and conversion with a small table of real factors.
using System;
using System.Collections.Generic;

namespace Melmedex.Core.Units
{
    public class Quantity
    {
        public Quantity(double value, string unit)
        {
            Value = value;
            Unit = unit;
        }

        public double Value { get; }

        public string Unit { get; }

        public override string ToString()
        {
            return $"{Value} {Unit}";
        }
    }

    public static class UnitsManager
    {
        private static string _userUnitSystem = "SI";

        // Length and angle unit of each unit system, named as the add-in reads them ("degree", "radian").
        private static readonly Dictionary<string, (string Length, string Angle)> UnitSystems = new Dictionary<string, (string, string)>
        {
            ["SI"] = ("m", "radian"),
            ["MKS"] = ("m", "degree"),
            ["NMM"] = ("mm", "degree"),
            ["CGS"] = ("cm", "degree"),
            ["BIN"] = ("in", "degree"),
            ["KMS"] = ("km", "degree"),
            ["BFT"] = ("ft", "degree"),
            // Unit systems a user defined (the host lets users make their own).
            ["DMS"] = ("dm", "radian"),
            ["YDS"] = ("yd", "degree"),
            ["MIS"] = ("mi", "degree")
        };

        // Size of one unit in the SI unit of its quantity (metre, radian).
        private static readonly Dictionary<string, double> SiFactors = new Dictionary<string, double>
        {
            ["m"] = 1.0,
            ["mm"] = 0.001,
            ["cm"] = 0.01,
            ["dm"] = 0.1,
            ["km"] = 1000.0,
            ["in"] = 0.0254,
            ["ft"] = 0.3048,
            ["yd"] = 0.9144,
            ["mi"] = 1609.344,
            ["radian"] = 1.0,
            ["degree"] = Math.PI / 180.0
        };

        public static string GetUserUnitSystem()
        {
            return _userUnitSystem;
        }

        public static void SetUserUnitSystem(string unitSystem)
        {
            if (!UnitSystems.ContainsKey(unitSystem))
            {
                throw new ArgumentException($"Unknown unit system '{unitSystem}'.");
            }
            _userUnitSystem = unitSystem;
        }

        public static string GetQuantityUnitForUnitSystem(string unitSystem, string quantityName)
        {
            var units = UnitSystems[unitSystem];
            return quantityName switch
            {
                "Length" => units.Length,
                "Angle" => units.Angle,
                _ => throw new ArgumentException($"No unit of '{quantityName}' in the unit system '{unitSystem}'.")
            };
        }

        // unitType is the quantity name ("Length", "Angle").
        public static double ConvertToUnitSystem(double value, string fromUnit, string toUnitSystem, string unitType)
        {
            string toUnit = GetQuantityUnitForUnitSystem(toUnitSystem, unitType);
            return value * Factor(fromUnit) / Factor(toUnit);
        }

        private static double Factor(string unit)
        {
            return SiFactors.TryGetValue(unit, out var factor) ? factor : throw new ArgumentException($"Unknown unit '{unit}'.");
        }
    }
}
