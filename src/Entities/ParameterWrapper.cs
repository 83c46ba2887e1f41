using CMPTEditor.Source_Code.Entities;

namespace CMPTEditor.Entities
{
    /// <summary>
    /// One row of the parameter grid; a new row is a Text parameter.
    /// </summary>
    public class ParameterWrapper
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DefaultValue { get; set; }
        public ParamTypeWrapper Type { get; set; } = new ParamTypeWrapper(ParamType.Text);
        public bool IsReadOnly { get; set; }
        public bool IsRequired { get; set; }
        public bool IsVisible { get; set; }
        public SystemType SystemType { get; set; }
        public string DefinitionType { get; set; }
        public string DefinitionGUID { get; set; }
    }
}
