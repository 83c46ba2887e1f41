namespace CMPTEditor.Source_Code.Entities
{
    /// <summary>
    /// Which template list a grid row belongs to: plain parameters are Default, the Comment and
    /// Description parameters, the four model links and the component type are system rows.
    /// </summary>
    public enum SystemType
    {
        Default,
        Parameter_Comment,
        Parameter_Description,
        ModelLink_Symbol,
        ModelLink_Footprint,
        ModelLink_HarnessConnectivity,
        ModelLink_HarnessLayout,
        ComponentType
    }
}
