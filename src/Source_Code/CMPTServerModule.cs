using DXP;

namespace CMPTEditor.Source_Code
{
    /// <summary>
    /// The plug-in's start: the host asks it for each CMPT document it opens or creates.
    /// </summary>
    public class CMPTServerModule : ServerModule
    {
        /// <summary>
        /// Joins a new editor form, document and presenter; a new, unnamed document takes the first
        /// free ComponentTemplateN.CMPT name.
        /// </summary>
        public override IServerDocument NewDocumentInstance(string argKind, string argFileName)
        {
            var form = new ServerEditorForm();
            var fileName = string.IsNullOrEmpty(argFileName) ? MainPresenter.GenerateNewDocumentPath() : argFileName;
            var document = new CMPTServerDocument(this, argKind, fileName, form);
            var presenter = new MainPresenter { View = form.ViewControl, ServerDocument = document };
            presenter.Initialize();
            presenter.SubscribeToServerEvents();
            document.AddViews();
            return document;
        }
    }
}
