/*
 * Gives every xUnit test a fresh host: the constructor makes a uniquely named temp folder, writes
 * the vault list there, points Utils.VaultsFile and the CMPT_DOCUMENTS variable at it, installs a
 * Windows Forms synchronization context, sends Console.Out to a buffer and only then installs the
 * client with a CMPTServerModule. xUnit builds a new instance per test and calls Dispose after it,
 * which closes open forms, restores the console and deletes the folder. The helpers write files
 * into that folder, open them through the client, reach a document's view, and answer modal file
 * dialogs from a timer.
 */
using CMPTEditor.Source_Code;
using CMPTEditor.Source_Code.Views;
using DXP;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CMPTEditor.Tests
{
    /// <summary>
    /// Sets the SDK stand-in up as the host does, with vaults, a documents folder and standard
    /// output of each test's own.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        /// <summary>
        /// GUIDs shared by the vault list and the templates below, so tests can compare view values
        /// and saved attributes against them.
        /// </summary>
        protected const string CompanyVault = "BE21166F-CECC-488F-8B51-E6FBBE1AFDC4";
        protected const string LabVault = "DE038446-8683-4B01-9DE3-31663167F9FD";
        protected const string ComponentLifecycle = "628D8660-4360-4294-84D2-7607F13F864C";
        protected const string FootprintLifecycle = "CA26AB3C-1B68-4B92-B2C6-4A613E62C320";
        protected const string NumericNaming = "5A4583C2-8209-4BD4-ACC2-6CBDD51B35B6";
        protected const string TextType = "4884412E-AAD1-4E69-922A-23C1C75250B1";

        /// <summary>
        /// Two vaults: the company one has two lifecycle definitions, each limited to one content
        /// type, and a naming scheme; the lab one has none. The footprint lifecycle's content type
        /// is the same GUID as the Resistor's PCBLIB model link data type.
        /// </summary>
        private const string Vaults =
            "<Vaults><Vault GUID='" + CompanyVault + "' HRID='Company Server' Features='DictionariesSupport'>" +
            "<LifeCycleDefinition GUID='" + ComponentLifecycle + "' HRID='Component Lifecycle' ControlPerContentType='true'><ContentType GUID='CB3C11C4-E317-11DF-B822-12313F0024A2'/></LifeCycleDefinition>" +
            "<LifeCycleDefinition GUID='" + FootprintLifecycle + "' HRID='Footprint Lifecycle' ControlPerContentType='true'><ContentType GUID='CB09A478-E317-11DF-B822-12313F0024A2'/></LifeCycleDefinition>" +
            "<RevisionNamingScheme GUID='" + NumericNaming + "' HRID='Numeric'/></Vault>" +
            "<Vault GUID='" + LabVault + "' HRID='Lab Server'/></Vaults>";

        /// <summary>
        /// A resistor with a value parameter, Comment, a dictionary parameter, a footprint link and
        /// a component type.
        /// </summary>
        protected const string Resistor =
            "<ComponentTemplate VaultGUID='" + CompanyVault + "' ItemGUID='ITEM-1' RevisionGUID='REV-1'>" +
            "<TargetVault AllowOverride='True'/><LifecycleDefinition GUID='" + ComponentLifecycle + "'/>" +
            "<ItemNamingTemplate Template='RES-{00000}'/><RevisionNamingScheme GUID='" + NumericNaming + "'/><DefaultFolder GUID='FOLDER-1'/>" +
            "<Parameters><Parameter Name='Resistance' ParamType='B90F0DAE-B695-41F5-BCB0-0DE5F75C9E50' DefaultValue='10k'/>" +
            "<Parameter Name='Comment' ParamType='" + TextType + "'/>" +
            "<Parameter Name='Case' ParamType='" + TextType + "' DefinitionType='Dictionary' DefinitionGUID='DICT-1' DefaultValue='0603'/></Parameters>" +
            "<ModelLinks><ModelLink Name='PCBLIB' DataType='CB09A478-E317-11DF-B822-12313F0024A2' DefaultValue='RES0603'/></ModelLinks>" +
            "<ComponentTypes><ComponentType Name='ComponentType' DefaultValue='Resistor'/></ComponentTypes></ComponentTemplate>";

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance writes into
        /// its own folder.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "cmpt-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly Client Client;
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the console writer
        /// from before the redirect; Dispose puts it back.
        /// </summary>
        private readonly TextWriter console = Console.Out;

        protected HostTest()
        {
            // The folder must exist before Write puts the vault file into it.
            Directory.CreateDirectory(Folder);
            Utils.VaultsFile = Write("vaults.xml", Vaults);
            Environment.SetEnvironmentVariable("CMPT_DOCUMENTS", Folder);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The redirect comes before Install so that anything the client prints while
            // installing also lands in Output.
            Console.SetOut(output);
            Client = Client.Install(new CMPTServerModule());
        }

        /// <summary>
        /// Everything written to the console since this test's constructor ran.
        /// </summary>
        protected string Output => output.ToString();

        public void Dispose()
        {
            // ToList copies the collection first, because closing a form removes it from OpenForms
            // and changing it during enumeration would throw.
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
            Console.SetOut(console);
            // Recursive delete also removes the saved, exported and imported files a test left
            // behind.
            Directory.Delete(Folder, true);
        }

        protected string Write(string name, string text)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        protected IServerDocument Open(string name, string text) => Client.OpenDocument(Write(name, text));

        /// <summary>
        /// Takes the first view only and casts its form; a document shown by another form type
        /// makes this throw.
        /// </summary>
        protected static MainViewControl ViewOf(IServerDocument document) => ((ServerEditorForm)document.Views[0].Form).ViewControl;

        /// <summary>
        /// Answers the next file dialog as a user would: types the path as its file name and
        /// accepts.
        /// </summary>
        protected static void AnswerFileDialog(string path)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires while a modal dialog
            // runs its own message loop; the command that opens the dialog is called after this
            // returns.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Until a form with an accept button exists, the tick returns and polls again
                // after another 100 ms.
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.AcceptButton != null);
                if (dialog == null) return;
                // Disposing stops the timer, so only one dialog is answered per call.
                timer.Dispose();
                // The first drop-down combo box is taken as the file name box; First throws if the
                // dialog has none.
                ControlsOf(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// Flattens the control tree depth first, each control before its children, so nested boxes
        /// in the dialog are found.
        /// </summary>
        private static IEnumerable<Control> ControlsOf(Control control) =>
            control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(ControlsOf(c)));
    }
}
