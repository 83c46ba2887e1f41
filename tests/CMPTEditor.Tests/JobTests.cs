/*
 * Runs the plug-in's commands and document calls the way the host does and checks what they leave
 * behind: the view's rows and selections, the saved or exported XML, the IFreeBinaryDocument
 * getters and the console text. Each test starts from the HostTest setup, so files, vaults and
 * output belong to that test alone. Commands take and return their arguments as one ref string of
 * pipe-separated Key=Value pairs. Modal file dialogs are answered by arming AnswerFileDialog
 * before the command that shows them.
 */
using CMPTEditor.Source_Code.Views;
using CMPTEditor.Utilities;
using DXP;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace CMPTEditor.Tests
{
    /// <summary>
    /// One test a job of the plug-in, run as the host runs it.
    /// </summary>
    public class JobTests : HostTest
    {
        [Fact]
        public void ShowCMPTEditorShowsTheGeneratedData()
        {
            // The command takes its parameters by ref, so a variable is needed even when nothing
            // is passed.
            var parameters = string.Empty;
            new Commands().Command_ShowCMPTEditor(null, ref parameters);

            // The editor opens as a MainServerDialog; Single fails if none or several are open.
            var view = Application.OpenForms.OfType<MainServerDialog>().Single().ViewControl;
            Assert.Equal(10, view.Parameters.Count);
            Assert.Equal("ParameterWrapper 9", view.Parameters[9].Name);
            // The setters take a key string, and the getters return the matching entry object,
            // whose ToString gives the name with the same index.
            view.SelectedLifeCycleDefinition = "9";
            view.SelectedRevisionNaming = "9";
            Assert.Equal("Lifecycle 9", view.SelectedLifeCycleDefinition.ToString());
            Assert.Equal("_revisionData 9", view.SelectedRevisionNaming.ToString());
        }

        [Fact]
        public void OpenShowsTheTemplate()
        {
            var view = ViewOf(Open("Resistor.CMPT", Resistor));

            // ComponentType comes first, then the model link, then the template's parameters in
            // file order; SCHLIB and Description are appended because the Resistor lacks them,
            // while Comment is already present and stays in its place.
            Assert.Equal(new[] { "ComponentType", "PCBLIB", "Resistance", "Comment", "Case", "SCHLIB", "Description" }, view.Parameters.Select(p => p.Name));
            // The Resistance parameter type GUID shows under its own name, and TextType shows as
            // Text.
            Assert.Equal(new[] { "Component Type", "Footprint", "Resistance", "Text" }, view.Parameters.Take(4).Select(p => p.Type.DisplayName));
            Assert.Equal("RES0603", view.Parameters[1].DefaultValue);
            // The template's VaultGUID is matched against the vault list and shown by its HRID.
            Assert.Equal("Company Server", view.SelectedVault);
            Assert.True(view.AllowOverrideVaults);
            Assert.Equal("Component Lifecycle", view.SelectedLifeCycleDefinition.ToString());
            Assert.Equal("Numeric", view.SelectedRevisionNaming.ToString());
            Assert.Equal("RES-{00000}", view.SelectedComponentNaming);
            Assert.Equal("FOLDER-1", view.SelectedDefaultFolder);
        }

        [Fact]
        public void CtrlSSavesTheEditsBetweenNotifications()
        {
            var document = Open("Resistor.CMPT", Resistor);
            var view = ViewOf(document);
            view.Parameters.Single(p => p.Name == "Resistance").Description = "Nominal";
            view.SelectedComponentNaming = "R-{000}";

            // ProcessCmdKey is protected, so it is called by reflection with a default Message and
            // Ctrl+S as its two arguments.
            object[] key = { new Message(), Keys.Control | Keys.S };
            typeof(Control).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, key);
            // Closing first means the reopened view is read back from disk, not from the open
            // document.
            Client.CloseDocument(document);

            // The regex fixes the order: notification 29, the save line with its file date, then
            // notification 10.
            Assert.Matches(@"notification 29: .*Resistor.CMPT\s+saved .*Resistor.CMPT, file date \S+ \S+\s+notification 10", Output);
            var reopened = ViewOf(Client.OpenDocument(document.GetFileName()));
            Assert.Equal("Nominal", reopened.Parameters.Single(p => p.Name == "Resistance").Description);
            Assert.Equal("R-{000}", reopened.SelectedComponentNaming);
        }

        [Fact]
        public void NewDocumentTakesTheFirstFreeName()
        {
            // ComponentTemplate1.CMPT already exists, so the new document has to skip that name.
            Write("ComponentTemplate1.CMPT", Resistor);

            // An empty file name opens a new, unsaved document.
            var document = Client.OpenDocument(string.Empty);
            Assert.True(document.DoFileSave("CMPT"));

            Assert.Equal(Path.Combine(Folder, "ComponentTemplate2.CMPT"), document.GetFileName());
            Assert.True(File.Exists(document.GetFileName()));
        }

        [Fact]
        public void LinkDocumentToReleaseVaultSetsTheGuids()
        {
            var document = Open("Linked.CMPT", "<ComponentTemplate/>");
            // Pipe-separated Key=Value pairs, here the three GUIDs to link.
            var parameters = "VaultGUID=" + LabVault + "|ItemGUID=ITEM-2|RevisionGUID=REV-2";
            new Commands().Command_LinkDocumentToReleaseVault(document.Views[0], ref parameters);
            document.DoFileSave("CMPT");

            // The open document implements the scripting interface, so the same object is cast.
            var scripting = (IFreeBinaryDocument)document;
            Assert.Equal(new[] { LabVault, "ITEM-2", "REV-2" }, new[] { scripting.GetVaultGUID(), scripting.GetItemGUID(), scripting.GetRevisionGUID() });
            // The root attributes of the saved file must hold the linked GUIDs too.
            var saved = XDocument.Load(document.GetFileName()).Root;
            Assert.Equal(new[] { LabVault, "ITEM-2", "REV-2" }, new[] { "VaultGUID", "ItemGUID", "RevisionGUID" }.Select(a => (string)saved.Attribute(a)));
        }

        [Fact]
        public void ScriptingMembersSetAndGetTheGuids()
        {
            var document = Open("Scripted.CMPT", "<ComponentTemplate/>");
            // The host asks for this service name before using the scripting members.
            Assert.True(document.SupportsService("FreeBinaryDocument"));

            var scripting = (IFreeBinaryDocument)document;
            // The three setters change the document; the save below is what writes them to the
            // file.
            scripting.SetVaultGUID("VAULT-3");
            scripting.SetItemGUID("ITEM-3");
            scripting.SetRevisionGUID("REV-3");
            document.DoFileSave("CMPT");

            Assert.Equal(new[] { "VAULT-3", "ITEM-3", "REV-3" }, new[] { scripting.GetVaultGUID(), scripting.GetItemGUID(), scripting.GetRevisionGUID() });
            Assert.Equal("VAULT-3", (string)XDocument.Load(document.GetFileName()).Root.Attribute("VaultGUID"));
        }

        [Fact]
        public void ValidateDocumentAnswersThroughResult()
        {
            var valid = Open("Valid.CMPT", Resistor).GetFileName();
            // Replacing the {00000} token leaves a naming template with no enumerated token, which
            // fails validation.
            var invalid = Open("Invalid.CMPT", Resistor.Replace("RES-{00000}", "RES-1")).GetFileName();

            Assert.Equal("True", Validate(valid));
            Assert.Equal("False", Validate(invalid));
            Assert.Contains("[Fatal Error] Invalid.CMPT: Component naming scheme should contains enumerated token", Output);
            // A file name that is not open also answers False.
            Assert.Equal("False", Validate(Path.Combine(Folder, "NotOpen.CMPT")));
        }

        /// <summary>
        /// Passes the file name, then reads Result back from the same ref string the command
        /// rewrote.
        /// </summary>
        private static string Validate(string fileName)
        {
            var parameters = "FileName=" + fileName;
            new Commands().Command_ValidateDocument(null, ref parameters);
            var result = string.Empty;
            Utils.GetParamterValue(parameters, "Result", ref result);
            return result;
        }

        /// <summary>
        /// The import accepts either a bare template or one wrapped in a component library.
        /// </summary>
        [Theory]
        [InlineData("cmpt", "{0}")]
        [InlineData("cmplib", "<ComponentLibrary><Templates>{0}</Templates></ComponentLibrary>")]
        public void ImportLoadsTheFileAndKeepsTheGuids(string extension, string format)
        {
            var document = Open("Resistor.CMPT", Resistor);
            // The imported template carries ITEM-9 so the test can show that the document's own
            // ITEM-1 is kept.
            var source = Write("Source." + extension, string.Format(format, "<ComponentTemplate ItemGUID='ITEM-9'><Parameters><Parameter Name='Imported' ParamType='" + TextType + "'/></Parameters></ComponentTemplate>"));

            // Armed before the import, because the command blocks inside the modal file dialog.
            AnswerFileDialog(source);
            var parameters = "Ext=" + extension;
            new Commands().Command_Import(document.Views[0], ref parameters);

            // The imported template replaces the rows, so its only parameter comes first.
            Assert.Equal("Imported", ViewOf(document).Parameters[0].Name);
            Assert.Equal("ITEM-1", ((IFreeBinaryDocument)document).GetItemGUID());
            Assert.Contains("modified " + document.GetFileName(), Output);
        }

        [Fact]
        public void ExportWritesTheChosenFile()
        {
            var document = Open("Resistor.CMPT", Resistor);
            var target = Path.Combine(Folder, "Exported.cmpt");
            // The first check box in the layout panel is taken as the allow-override box.
            var allowOverride = ViewOf(document).Controls.OfType<TableLayoutPanel>().Single().Controls.OfType<CheckBox>().First();
            // Unchecking is an edit made before the export.
            allowOverride.Checked = false;

            AnswerFileDialog(target);
            var parameters = string.Empty;
            new Commands().Command_Export(document.Views[0], ref parameters);
            allowOverride.Checked = true;

            var exported = XDocument.Load(target).Root;
            Assert.Equal("ITEM-1", (string)exported.Attribute("ItemGUID"));
            Assert.Contains("Resistance", exported.Descendants("Parameter").Select(p => (string)p.Attribute("Name")));
            // The export leaves the document modified, so the later edit is no new change.
            Assert.Single(Regex.Matches(Output, "modified "));
        }

        [Fact]
        public void EditCommandsAreReportedDisabled()
        {
            foreach (var name in new[] { "Undo", "Redo", "Cut", "Copy", "Paste" })
            {
                // Seven arguments in the method's order; slot 2 starts true so that leaving it
                // unchanged fails the assert.
                object[] state = { null, string.Empty, true, false, true, string.Empty, string.Empty };
                // Each GetState_ method is looked up by name and invoked by reflection.
                typeof(Commands).GetMethod("GetState_" + name).Invoke(new Commands(), state);
                Assert.False((bool)state[2], name);
            }
        }

        [Fact]
        public void FileDateComesThroughTheHostExport()
        {
            var path = Write("Dated.CMPT", Resistor);
            // A fixed write time gives a known value to compare with.
            File.SetLastWriteTime(path, new DateTime(2024, 5, 6, 7, 8, 9));

            // The export returns an OLE Automation date, which FromOADate turns back into a
            // DateTime; a second of difference is allowed.
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), DateTime.FromOADate(VFS_Utils.GetFileModifiedDateTime(path)), TimeSpan.FromSeconds(1));
        }
    }
}
