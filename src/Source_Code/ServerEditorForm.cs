namespace CMPTEditor.Source_Code
{
    /// <summary>
    /// The editor window of a host document, the same window as the editor dialog.
    /// </summary>
    public class ServerEditorForm : Views.MainServerDialog
    {
    }
}
