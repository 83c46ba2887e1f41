using System;

namespace CMPTEditor.Source_Code
{
    /// <summary>
    /// The vault release a document is linked to.
    /// </summary>
    public class ServerDocumentLinkToVaultEventArgs : EventArgs
    {
        public string VaultGUID { get; set; }
        public string ItemGUID { get; set; }
        public string RevisionGUID { get; set; }
    }
}
