/*
 * Converts between ParamType values and GUID strings in two lookup pairs. Value kinds such as
 * Voltage and Time map to parameter type GUIDs. The four model kinds, PCBLIB, SCHLIB,
 * HarnessWiring and HarnessLayout, map to content type GUIDs and to a model-link SystemType. Every
 * lookup throws a plain Exception for anything it does not list, so callers must route a type to
 * the matching pair.
 */
using CMPTEditor.Source_Code;
using CMPTEditor.Source_Code.Entities;
using System;

namespace CMPTEditor.Utilities
{
    public static class DataHelper
    {
        public static string DefaultComponentNaming => "CMP-{00000}";

        /// <summary>
        /// Matching is exact and case-sensitive, so a lowercase or braced GUID, and null, all reach
        /// the default and throw. The fourteen cases mirror ParamTypeToParameterTypeGUID, so each
        /// listed GUID converts to a ParamType and back to the same string.
        /// </summary>
        public static ParamType ParameterTypeGUIDToParamType(string paramTypeGUID)
        {
            switch (paramTypeGUID)
            {
                case "4884412E-AAD1-4E69-922A-23C1C75250B1":
                    return ParamType.Text;
                case "28379228-D94F-4F3B-8038-3FE85C36E292":
                    return ParamType.Voltage;
                case "BC2897DA-2143-4E76-8318-50A159276C56":
                    return ParamType.Current;
                case "B90F0DAE-B695-41F5-BCB0-0DE5F75C9E50":
                    return ParamType.Resistance;
                case "0629FA77-BB3E-4045-91F0-CC1164D3D0AA":
                    return ParamType.Capacitance;
                case "DDF49AC0-734C-4C3E-82A9-0D5109AF02FB":
                    return ParamType.Inductance;
                case "A40E567D-1324-4823-8379-FB7E896E18B9":
                    return ParamType.Power;
                case "F4CAEC49-EE33-46C9-AF4A-260721F7AA26":
                    return ParamType.Frequency;
                case "AB1C0C5E-0234-4A88-9ADD-184638343C79":
                    return ParamType.Temperature;
                case "5A9430B6-0CEE-4421-9B4D-C4D85138E548":
                    return ParamType.Decibels;
                case "935791AE-95D8-4D5E-B810-E9B66A56E5A5":
                    return ParamType.Percent;
                case "B0C104C5-1A99-4DE5-A539-D5FC817D4B3E":
                    return ParamType.Length;
                case "53176ED9-426D-47B6-A321-17B6CBE8A274":
                    return ParamType.Mass;
                case "9235072D-7541-4D79-BF65-C15ECBB62700":
                    return ParamType.Time;
                default:
                    throw new Exception("Unsupported Parameter Type");
            }
        }

        /// <summary>
        /// Only value types are handled here; the model types PCBLIB, SCHLIB and the harness types
        /// throw and belong to ParamTypeToContentTypeGUID.
        /// </summary>
        public static string ParamTypeToParameterTypeGUID(ParamType paramType)
        {
            // This gives the same error message as the reverse lookup, so the message alone does
            // not tell which direction failed.
            switch (paramType)
            {
                case ParamType.Text:
                    return "4884412E-AAD1-4E69-922A-23C1C75250B1";
                case ParamType.Voltage:
                    return "28379228-D94F-4F3B-8038-3FE85C36E292";
                case ParamType.Current:
                    return "BC2897DA-2143-4E76-8318-50A159276C56";
                case ParamType.Resistance:
                    return "B90F0DAE-B695-41F5-BCB0-0DE5F75C9E50";
                case ParamType.Capacitance:
                    return "0629FA77-BB3E-4045-91F0-CC1164D3D0AA";
                case ParamType.Inductance:
                    return "DDF49AC0-734C-4C3E-82A9-0D5109AF02FB";
                case ParamType.Power:
                    return "A40E567D-1324-4823-8379-FB7E896E18B9";
                case ParamType.Frequency:
                    return "F4CAEC49-EE33-46C9-AF4A-260721F7AA26";
                case ParamType.Temperature:
                    return "AB1C0C5E-0234-4A88-9ADD-184638343C79";
                case ParamType.Decibels:
                    return "5A9430B6-0CEE-4421-9B4D-C4D85138E548";
                case ParamType.Percent:
                    return "935791AE-95D8-4D5E-B810-E9B66A56E5A5";
                case ParamType.Length:
                    return "B0C104C5-1A99-4DE5-A539-D5FC817D4B3E";
                case ParamType.Mass:
                    return "53176ED9-426D-47B6-A321-17B6CBE8A274";
                case ParamType.Time:
                    return "9235072D-7541-4D79-BF65-C15ECBB62700";
                default:
                    throw new Exception("Unsupported Parameter Type");
            }
        }

        public static ParamType ContentTypeGUIDToParamType(string contentTypeGUID)
        {
            // Matching is exact and case-sensitive like the parameter lookup. Only this lookup
            // puts the input in the message: "abc" gives "Unsupported Content Type: abc".
            switch (contentTypeGUID)
            {
                case "CB09A478-E317-11DF-B822-12313F0024A2":
                    //PCB Footprint
                    return ParamType.PCBLIB;
                case "CB22DA24-E317-11DF-B822-12313F0024A2":
                    //Symbol
                    return ParamType.SCHLIB;
                case "152706E5-21EA-42FD-A924-BE2BA9348771":
                    //Harness Connectivity
                    return ParamType.HarnessWiring;
                case "CC812175-A0A1-11ED-9735-02434D045006":
                    //Harness Layout
                    return ParamType.HarnessLayout;
                default:
                    throw new Exception($"Unsupported Content Type: {contentTypeGUID}");
            }
        }

        /// <summary>
        /// This is the inverse of the method above for the same four types. A value kind such as
        /// Text throws here.
        /// </summary>
        public static string ParamTypeToContentTypeGUID(ParamType paramType)
        {
            switch (paramType)
            {
                case ParamType.PCBLIB:
                    //PCB Footprint
                    return "CB09A478-E317-11DF-B822-12313F0024A2";
                case ParamType.SCHLIB:
                    //Symbol
                    return "CB22DA24-E317-11DF-B822-12313F0024A2";
                case ParamType.HarnessWiring:
                    //Harness Connectivity
                    return "152706E5-21EA-42FD-A924-BE2BA9348771";
                case ParamType.HarnessLayout:
                    //Harness Layout
                    return "CC812175-A0A1-11ED-9735-02434D045006";
                default:
                    throw new Exception("Unsupported Content Type");
            }
        }

        /// <summary>
        /// It covers the same four model types as the content type lookups, so any type those
        /// accept also has a SystemType here.
        /// </summary>
        public static SystemType GetModelLinkSystemType(ParamType type)
        {
            switch (type)
            {
                case ParamType.PCBLIB:
                    return SystemType.ModelLink_Footprint;
                case ParamType.SCHLIB:
                    return SystemType.ModelLink_Symbol;
                case ParamType.HarnessWiring:
                    return SystemType.ModelLink_HarnessConnectivity;
                case ParamType.HarnessLayout:
                    return SystemType.ModelLink_HarnessLayout;
                default:
                    // A plain Exception is thrown here, as in every lookup in this class, so only
                    // a handler for Exception itself catches it.
                    throw new Exception("Unsupported model link type.");
            }
        }
    }
}
