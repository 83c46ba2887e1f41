/*
 * Host document for the editor. Load, save, vault linking, GUID get and set, import, export and
 * validation are all passed to events raised with the document as sender. With no subscriber, each
 * falls back to a fixed default: success for load and save, false for validation, empty strings
 * for GUID reads and no action otherwise. Modified dates are refreshed from the file's VFS
 * attributes. AddViews needs ServerEditorForm, so the form must be set first, through the
 * four-argument constructor or the property.
 */
using DXP;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace CMPTEditor.Source_Code
{
    /// <summary>
    /// AutoDispatch exposes the public members to late-bound COM callers, and the DispId attributes
    /// fix the dispatch ids of the GUID and items methods.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class CMPTServerDocument : ServerDocument, IDisposable, IFreeBinaryDocument
    {
        public ServerEditorForm ServerEditorForm { get; set; }
        public IServerDocumentView DocumentView { get; set; }

        public const string ViewEditorName = "CMPTEditor";
        /// <summary>
        /// Both dates start at 0 and change only in UpdateModifiedDateImpl.
        /// </summary>
        private double docModifiedDate = default(double);
        private double fileModifiedDate = default(double);

        public event EventHandler<ServerDocumentEventArgs> OnFileLoad;
        public event EventHandler<ServerDocumentEventArgs> OnFileSave;
        public event SetGuidHandler OnSetVaultGuid;
        public event SetGuidHandler OnSetItemGuid;
        public event SetGuidHandler OnSetRevisionGuid;
        public event EventHandler<ServerDocumentLinkToVaultEventArgs> OnLinkToVault;
        public event GetGuidHandler OnGetVaultGuid;
        public event GetGuidHandler OnGetItemGuid;
        public event GetGuidHandler OnGetRevisionGuid;
        public event ImportHandler OnImport;
        public event EventHandler OnExport;
        public event ValidateHandler OnValidate;
        public delegate string GetGuidHandler(object document);
        public delegate void SetGuidHandler(object document, string guid);
        public delegate void ImportHandler(object document, string extension);
        public delegate bool ValidateHandler(object document);

        public CMPTServerDocument(IServerModule argServerModule, string argKind, string argFileName, ServerEditorForm serverEditorForm) : this(argServerModule, argKind, argFileName)
        {
            ServerEditorForm = serverEditorForm;
        }

        public CMPTServerDocument(IServerModule argServerModule, string argKind, string argFileName) : base(argServerModule, argKind, argFileName)
        {
        }

        public void AddViews()
        {
            // The three-argument constructor leaves the form null, so calling this without setting
            // it throws.
            if (ServerEditorForm == null) throw new ArgumentNullException(nameof(ServerEditorForm));

            DocumentView = new ServerDocumentEditorView(ServerEditorForm, ViewEditorName, this);
            AddView(DocumentView);
        }

        /// <summary>
        /// A subscriber reports success through IsValid; with no subscriber the load counts as
        /// valid.
        /// </summary>
        protected override bool FileLoad()
        {
            var isValid = true;
            if (OnFileLoad != null)
            {
                var fileLoadArgs = new ServerDocumentEventArgs()
                {
                    FileName = GetFileName()
                };

                OnFileLoad(this, fileLoadArgs);
                isValid = fileLoadArgs.IsValid;
            }

            if (!isValid)
            {
                // The close runs as a task on the caller's synchronization context, so it happens
                // after FileLoad has returned. The modified flag is cleared first.
                // FromCurrentSynchronizationContext throws if the calling thread has no context.
                Task t = new Task(() =>
                {
                    SetModified(false);
                    GlobalVars.Client.CloseDocument(this);
                });
                t.Start(TaskScheduler.FromCurrentSynchronizationContext());
            }

            return isValid;
        }

        protected override bool FileSave(string argKind)
        {
            // Save succeeds when no subscriber exists; otherwise the subscriber's IsValid is
            // returned.
            if (OnFileSave != null)
            {
                var saveArgs = new ServerDocumentEventArgs { ArgKind = argKind, FileName = GetFileName() };
                OnFileSave(this, saveArgs);
                return saveArgs.IsValid;
            }
            return true;
        }

        protected override bool SupportsReloadImpl() => true;

        protected override void UpdateModifiedDateImpl()
        {
            // When the file does not exist, fileModifiedDate keeps its previous value. A
            // never-saved file therefore leaves both dates at 0.
            if (System.IO.File.Exists(GetFileName()))
            {
                fileModifiedDate = Utilities.VFS_Utils.GetFileModifiedDateTime(GetFileName());
            }

            // The document date always equals the file date after this call.
            docModifiedDate = fileModifiedDate;
        }

        protected override double GetDocumentModifiedDateImpl() => docModifiedDate;

        protected override double GetFileModifiedDateImpl() => fileModifiedDate;

        public void LinkToVault(string vaultGuid, string itemGuid, string revisionGuid)
        {
            // With no subscriber the link request is dropped without notice.
            if (OnLinkToVault != null)
            {
                var args = new ServerDocumentLinkToVaultEventArgs() { VaultGUID = vaultGuid, ItemGUID = itemGuid, RevisionGUID = revisionGuid };
                OnLinkToVault(this, args);
            }
        }

        public bool Validate()
        {
            // With several subscribers, the delegate returns the last one's result; with none, the
            // document is invalid.
            return OnValidate != null ? OnValidate(this) : false;
        }


        public void Import(string extension)
        {
            if (OnImport != null)
            {
                OnImport(this, extension); 
            }
        }

        public void Export()
        {
            if (OnExport != null)
            {
                OnExport(this, new EventArgs());
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// These getters return an empty string when nothing is subscribed. With several
        /// subscribers the last one's string is returned.
        /// </summary>
        [DispId(3054)]
        public string GetVaultGUID()
        {
            if (OnGetVaultGuid != null)
            {
                return OnGetVaultGuid(this);
            }
            else
            {
                return string.Empty;
            }
        }

        [DispId(3055)]
        public string GetItemGUID()
        {
            if (OnGetItemGuid != null)
            {
                return OnGetItemGuid(this);
            }
            else
            {
                return string.Empty;
            }
        }

        [DispId(3056)]
        public string GetRevisionGUID()
        {
            if (OnGetRevisionGuid != null)
            {
                return OnGetRevisionGuid(this);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Does nothing with argItems and is hidden from editor listings; SetItems below is the
        /// same.
        /// </summary>
        [DispId(3057)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetItems(object argItems)
        {
        }

        /// <summary>
        /// The GUID setters forward the string unchanged; with no subscriber the value is not
        /// stored anywhere.
        /// </summary>
        [DispId(3058)]
        public void SetVaultGUID(string argVaultGUID)
        {
            if (OnSetVaultGuid != null)
            {
                OnSetVaultGuid(this, argVaultGUID);
            }
        }

        [DispId(3059)]
        public void SetItemGUID(string argItemGUID)
        {
            if (OnSetItemGuid != null)
            {
                OnSetItemGuid(this, argItemGUID);
            }
        }

        [DispId(3060)]
        public void SetRevisionGUID(string argRevisionGUID)
        {
            if (OnSetRevisionGuid != null)
            {
                OnSetRevisionGuid(this, argRevisionGUID);
            }
        }

        [DispId(3061)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetItems(object argItems)
        {
        }

        /// <summary>
        /// Adds "FreeBinaryDocument" to the services the base reports, matching the
        /// IFreeBinaryDocument interface.
        /// </summary>
        protected override bool SupportsServiceImpl(string argServiceName) => (base.SupportsServiceImpl(argServiceName)) || (argServiceName == "FreeBinaryDocument");

    }
}
