/*
 * Value types, library model types and the component type that a parameter can have. EnumHelper
 * reads each [Description] to get the name shown in the type picker.
 */
using System.ComponentModel;

namespace CMPTEditor.Source_Code.Entities
{
    /// <summary>
    /// Parameter value types, model types and the component type; the description is the name
    /// shown in the type picker.
    /// </summary>
    public enum ParamType
    {
        [Description("Text")]
        Text,
        [Description("Voltage")]
        Voltage,
        [Description("Current")]
        Current,
        [Description("Resistance")]
        Resistance,
        [Description("Capacitance")]
        Capacitance,
        [Description("Inductance")]
        Inductance,
        [Description("Power")]
        Power,
        [Description("Frequency")]
        Frequency,
        [Description("Temperature")]
        Temperature,
        [Description("Decibels")]
        Decibels,
        [Description("Percent")]
        Percent,
        [Description("Length")]
        Length,
        [Description("Mass")]
        Mass,
        /// <summary>
        /// The type picker offers the members from Text to Time in declaration order, so a new
        /// value type belongs at or before this line.
        /// </summary>
        [Description("Time")]
        Time,
        [Description("Footprint")]
        PCBLIB,
        [Description("Symbol")]
        SCHLIB,
        [Description("Harness Wiring")]
        HarnessWiring,
        [Description("Harness Layout")]
        HarnessLayout,
        [Description("Component Type")]
        ComponentType,
        /// <summary>
        /// This member shares Text's value and description, so either name gives "Text" and the
        /// range loop does not list it twice.
        /// </summary>
        [Description("Text")]
        TYPE_STRING = Text
    }
}
