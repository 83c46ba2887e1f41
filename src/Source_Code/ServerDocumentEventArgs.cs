using System;

namespace CMPTEditor.Source_Code
{
    /// <summary>
    /// A load or save request for the document's file; the handler answers through IsValid.
    /// </summary>
    public class ServerDocumentEventArgs : EventArgs
    {
        public string FileName { get; set; }
        public string ArgKind { get; set; }
        public bool IsValid { get; set; }
    }
}
