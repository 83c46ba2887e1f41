// Stand-in of the host suite's server module, document and document view types.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DXP
{
    public interface IServerModule
    {
        /// <summary>
        /// Makes the document the host asks for; an empty file name asks for a new document.
        /// </summary>
        IServerDocument NewDocumentInstance(string argKind, string argFileName);
    }

    public abstract class ServerModule : IServerModule
    {
        public abstract IServerDocument NewDocumentInstance(string argKind, string argFileName);
    }

    public interface IServerDocument
    {
        List<IServerDocumentView> Views { get; }
        string GetFileName();
        void SetModified(bool argModified);
        bool DoFileLoad();
        bool DoFileSave(string argKind);
        bool SupportsService(string argServiceName);
    }

    /// <summary>
    /// The host loads and saves a document through DoFileLoad and DoFileSave, then takes the
    /// document's dates with UpdateModifiedDateImpl and prints the outcome.
    /// </summary>
    public abstract class ServerDocument : IServerDocument
    {
        private readonly string fileName;
        private bool modified;

        public List<IServerDocumentView> Views { get; } = new List<IServerDocumentView>();

        protected ServerDocument(IServerModule argServerModule, string argKind, string argFileName)
        {
            fileName = argFileName;
        }

        public string GetFileName() => fileName;

        public void SetModified(bool argModified)
        {
            if (argModified && !modified) Console.WriteLine("modified " + fileName);
            modified = argModified;
        }

        public void AddView(IServerDocumentView argView) => Views.Add(argView);

        public bool SupportsService(string argServiceName) => SupportsServiceImpl(argServiceName);

        public bool DoFileLoad() => Report("opened", FileLoad());

        public bool DoFileSave(string argKind) => Report("saved", FileSave(argKind));

        private bool Report(string action, bool done)
        {
            UpdateModifiedDateImpl();
            Console.WriteLine(done
                ? action + " " + fileName + ", file date " + DateTime.FromOADate(GetFileModifiedDateImpl()).ToString("yyyy-MM-dd HH:mm:ss")
                : "error: " + fileName + " not " + action);
            return done;
        }

        protected abstract bool FileLoad();
        protected abstract bool FileSave(string argKind);
        protected abstract bool SupportsReloadImpl();
        protected abstract void UpdateModifiedDateImpl();
        protected abstract double GetDocumentModifiedDateImpl();
        protected abstract double GetFileModifiedDateImpl();
        protected virtual bool SupportsServiceImpl(string argServiceName) => false;
    }

    public interface IServerDocumentView
    {
        IServerDocument OwnerDocument { get; }
        Form Form { get; }
    }

    /// <summary>
    /// A document view shown as the given form.
    /// </summary>
    public class ServerDocumentEditorView : IServerDocumentView
    {
        public ServerDocumentEditorView(Control form, string viewName, IServerDocument owner)
        {
            Form = (Form)form;
            OwnerDocument = owner;
        }

        public Form Form { get; }
        public IServerDocument OwnerDocument { get; }
    }

    public static class IServerDocumentViewHelper
    {
        public static IServerDocument GetOwnerDocument(IServerDocumentView view) => view?.OwnerDocument;
    }

    /// <summary>
    /// The scripting members of a document that offers service "FreeBinaryDocument".
    /// </summary>
    public interface IFreeBinaryDocument
    {
        string GetVaultGUID();
        string GetItemGUID();
        string GetRevisionGUID();
        void GetItems(object argItems);
        void SetVaultGUID(string argVaultGUID);
        void SetItemGUID(string argItemGUID);
        void SetRevisionGUID(string argRevisionGUID);
        void SetItems(object argItems);
    }

    public class DocumentNotification
    {
        public DocumentNotification(int code, IServerDocument document)
        {
            Code = code;
            Document = document;
        }

        public int Code { get; }
        public IServerDocument Document { get; }
    }
}
