// Stand-in of the host suite's client: its globals, open documents, notifications, dialogs and
// the "Key=Value|Key=Value" parameter strings of its commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DXP
{
    public static class GlobalVars
    {
        public static Client Client;
        public static EDP.IDXPWorkSpace DXPWorkSpace;
        public static EDesignData EDesignData;
    }

    /// <summary>
    /// Holds the open documents of the plug-in's module; the one last opened or activated is
    /// focused. Everything it does is printed to standard output.
    /// </summary>
    public class Client
    {
        private readonly IServerModule module;

        public List<IServerDocument> Documents { get; } = new List<IServerDocument>();
        public IServerDocument FocusedDocument { get; private set; }

        public Client(IServerModule module)
        {
            this.module = module;
        }

        /// <summary>
        /// Sets the globals of the SDK as the host does before it loads a plug-in.
        /// </summary>
        public static Client Install(IServerModule module)
        {
            GlobalVars.Client = new Client(module);
            GlobalVars.DXPWorkSpace = new EDP.DXPWorkSpace();
            GlobalVars.EDesignData = new EDesignData();
            ComponentLib.GlobalVars.CmplibManager = new ComponentLib.ComponentLibraryManager();
            return GlobalVars.Client;
        }

        /// <summary>
        /// Opens a file as a document of the module and shows its editor; an empty name makes a new
        /// document, which the module names and nothing loads.
        /// </summary>
        public IServerDocument OpenDocument(string fileName)
        {
            var document = module.NewDocumentInstance("CMPT", fileName);
            Documents.Add(document);
            FocusedDocument = document;
            if (fileName.Length == 0)
            {
                Console.WriteLine("new document " + document.GetFileName());
            }
            else if (!document.DoFileLoad())
            {
                return document;
            }

            foreach (var view in document.Views)
            {
                view.Form.Text = Path.GetFileName(document.GetFileName());
                view.Form.Activated += (sender, e) => FocusedDocument = document;
                view.Form.FormClosed += (sender, e) =>
                {
                    if (Documents.Contains(document)) CloseDocument(document);
                };
                view.Form.Show();
            }
            return document;
        }

        public void CloseDocument(IServerDocument document)
        {
            Documents.Remove(document);
            if (FocusedDocument == document) FocusedDocument = Documents.LastOrDefault();
            foreach (var view in document.Views) view.Form.Close();
            Console.WriteLine("closed " + document.GetFileName());
        }

        public void BroadcastNotification(DocumentNotification notification)
        {
            Console.WriteLine("notification " + notification.Code + ": " + notification.Document.GetFileName());
        }
    }

    public static class IClientHelper
    {
        public static IServerDocument GetDocumentByPath(Client client, string fileName) =>
            client.Documents.FirstOrDefault(d => string.Equals(d.GetFileName(), fileName, StringComparison.OrdinalIgnoreCase));

        public static ClientAPI GetClientAPI(Client client) => new ClientAPI();
    }

    public class ClientAPI
    {
        /// <summary>
        /// The folder in environment variable CMPT_DOCUMENTS, else the current folder.
        /// </summary>
        public string SpecialFolder_AltiumAllUserDocuments() =>
            Environment.GetEnvironmentVariable("CMPT_DOCUMENTS") ?? Environment.CurrentDirectory;
    }

    public static class IClientAPI_InterfaceHelper
    {
        public static IUIDialogManager GetUIDialogManager(ClientAPI clientAPI) => new UIDialogManager();
    }

    public interface IUIDialogManager
    {
        bool ConfirmOKCancel(string message, string title);
        bool ConfirmNoYes(string message, string title);
        void ShowError(string message, string title);
        void ShowWarning(string message, string title);
        void ShowInfo(string message, string title);
    }

    /// <summary>
    /// Messages are printed as "title: message"; confirmations ask with a message box.
    /// </summary>
    internal class UIDialogManager : IUIDialogManager
    {
        public bool ConfirmOKCancel(string message, string title) => MessageBox.Show(message, title, MessageBoxButtons.OKCancel) == DialogResult.OK;
        public bool ConfirmNoYes(string message, string title) => MessageBox.Show(message, title, MessageBoxButtons.YesNo) == DialogResult.Yes;
        public void ShowError(string message, string title) => Console.WriteLine(title + ": " + message);
        public void ShowWarning(string message, string title) => Console.WriteLine(title + ": " + message);
        public void ShowInfo(string message, string title) => Console.WriteLine(title + ": " + message);
    }

    public class EDesignData
    {
        /// <summary>
        /// A naming scheme must hold an enumerated token such as {00000}.
        /// </summary>
        public bool ValidateNamingScheme(string namingScheme) => namingScheme != null && Regex.IsMatch(namingScheme, @"\{0+\}");
    }

    public static partial class Utils
    {
        /// <summary>
        /// Finds Name in "Key=Value|Key=Value", ignoring case.
        /// </summary>
        public static bool GetParamterValue(string parameters, string name, ref string value)
        {
            foreach (var pair in (parameters ?? string.Empty).Split('|'))
            {
                var index = pair.IndexOf('=');
                if (index >= 0 && string.Equals(pair.Substring(0, index), name, StringComparison.OrdinalIgnoreCase))
                {
                    value = pair.Substring(index + 1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Replaces the value of Name, ignoring case, or appends the pair.
        /// </summary>
        public static void SetParamterValue(ref string parameters, string name, string value)
        {
            var pairs = (parameters ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var index = pairs.FindIndex(p => string.Equals(p.Split('=')[0], name, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) pairs[index] = name + "=" + value;
            else pairs.Add(name + "=" + value);
            parameters = string.Join("|", pairs);
        }
    }
}
