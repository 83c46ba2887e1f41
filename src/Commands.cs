/*
 * Command handlers the host calls by name: each GetState_ method can set the ref flags that
 * control a command's menu state, and each Command_ method runs the command. The link, import and
 * export commands find the CMPTServerDocument that owns the view and call its method, which raises
 * the matching document event. ValidateDocument instead looks the document up by file path and
 * writes its answer back into the parameter string. Parameters arrive as one
 * "Name=Value|Name=Value" string.
 */
using DXP;
using CMPTEditor.Source_Code.Views;
using CMPTEditor.Source_Code;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

public class Commands
{
    /// <summary>
    /// Sets none of the ref values, so the state the host passed in stands.
    /// </summary>
    public void GetState_ShowCMPTEditor(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
    }

    /// <summary>
    /// Ignores the view and the parameters; each call builds and shows a new dialog.
    /// </summary>
    public void Command_ShowCMPTEditor(IServerDocumentView view, ref string parameters)
    {
        ShowForm();
    }

    public void GetState_LinkDocumentToReleaseVault(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
        
    }

    public void Command_LinkDocumentToReleaseVault(IServerDocumentView argContext, ref string argParameters)
    {
        // When the view's owner is not a CMPTServerDocument the command does nothing.
        if (IServerDocumentViewHelper.GetOwnerDocument(argContext) is CMPTServerDocument cmptServerDocument)
        {
            // Splits "VaultGUID=a|ItemGUID=b|RevisionGUID=c" into three pairs, first on '|' and
            // then on '='. A piece with no '=' throws on x[1], a repeated name throws in
            // ToDictionary, and text after a second '=' in one piece is dropped.
            var paramDictionary = argParameters.Split('|').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1]);
            // A missing name throws KeyNotFoundException before the document is reached.
            cmptServerDocument.LinkToVault(paramDictionary["VaultGUID"], paramDictionary["ItemGUID"], paramDictionary["RevisionGUID"]);
        }
    }

    public void GetState_ValidateDocument(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {

    }

    public void Command_ValidateDocument(IServerDocumentView argContext, ref string argParameters)
    {
        // Starts false, so Result reads "False" when FileName is absent or empty, or when the path
        // does not resolve to a CMPTServerDocument.
        bool valid = false;
        var fileName = string.Empty;
        if (Utils.GetParamterValue(argParameters, "FileName", ref fileName) && !string.IsNullOrEmpty(fileName))
        {
            // The document is found by path through the client rather than through argContext, so
            // the command can target a document other than the one in view.
            if (IClientHelper.GetDocumentByPath(GlobalVars.Client, fileName) is CMPTServerDocument cmptServerDocument)
            {
                valid = cmptServerDocument.Validate();
            }
        }

        // The answer goes back through the ref parameter string; bool.ToString writes "True" or
        // "False".
        Utils.SetParamterValue(ref argParameters, "Result", valid.ToString());

    }

    private void ShowForm()
    {
        var view = new MainServerDialog();
        // Scales the dialog by the DPI factor reported for it; Scale multiplies both width and
        // height by that factor.
        float scale = Convert.ToSingle(Altium.Controls.Custom.DpiUtils.GetMultiplyScaleIndex(view));
        view.Scale(new SizeF(scale, scale));
        MainPresenter presenter = new MainPresenter()
        {
            View = view.ViewControl,
            TestMode = true
        };
        // The presenter is initialized before the form appears. Show is modeless, so ShowForm
        // returns while the dialog stays open.
        presenter.Initialize();
        view.Show();
    }

    /// <summary>
    /// Undo, Redo, Cut, Copy and Paste are always reported disabled, and their Command_ methods
    /// below do nothing.
    /// </summary>
    public void GetState_Undo(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
        argEnabled = false;
    }

    public void GetState_Redo(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
        argEnabled = false;
    }

    public void GetState_Cut(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
        argEnabled = false;
    }

    public void GetState_Copy(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
        argEnabled = false;
    }

    public void GetState_Paste(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
        argEnabled = false;
    }

    /// <summary>
    /// Import and Export leave their state untouched, unlike the edit commands above.
    /// </summary>
    public void GetState_Import(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
    }

    public void GetState_Export(IServerDocumentView argContext, ref string argParameters, ref bool argEnabled, ref bool argChecked, ref bool argVisible, ref string argCaption, ref string argImageFile)
    {
    }

    public void Command_Undo(IServerDocumentView argView, ref string argParameters)
    {

    }

    public void Command_Redo(IServerDocumentView argView, ref string argParameters)
    {
    }

    public void Command_Cut(IServerDocumentView argView, ref string argParameters)
    {
    }

    public void Command_Copy(IServerDocumentView argView, ref string argParameters)
    {
    }

    public void Command_Paste(IServerDocumentView argView, ref string argParameters)
    {
    }

    public void Command_Import(IServerDocumentView argView, ref string argParameters)
    {
        if (IServerDocumentViewHelper.GetOwnerDocument(argView) is CMPTServerDocument cmptServerDocument)
        {
            // Uses the same "Name=Value|..." parsing and failure cases as
            // LinkDocumentToReleaseVault, and needs an "Ext" entry.
            var paramDictionary = argParameters.Split('|').Select(x => x.Split('=')).ToDictionary(x => x[0], x => x[1]);
            cmptServerDocument.Import(paramDictionary["Ext"]);
        }
    }

    public void Command_Export(IServerDocumentView argView, ref string argParameters)
    {
        if (IServerDocumentViewHelper.GetOwnerDocument(argView) is CMPTServerDocument cmptServerDocument)
        {
            // Export takes no parameters; the document's OnExport subscriber decides what is
            // written.
            cmptServerDocument.Export();
        }
    }
}
