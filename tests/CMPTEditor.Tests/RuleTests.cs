/*
 * Pins the rules that the jobs depend on: DataHelper's type mappings and the exceptions for types
 * they don't cover, the system rows added to templates, lifecycle filtering by content type, vault
 * lookup through a .Info file, refusal of unusable files, parsing of command parameter strings,
 * dictionary parameters and their wrappers, row deletion from the grid and action entries in the
 * type list. Tests that open documents use the HostTest setup and read results from the view, the
 * saved XML or the captured console.
 */
using CMPTEditor.Entities;
using CMPTEditor.Source_Code;
using CMPTEditor.Source_Code.Entities;
using CMPTEditor.Utilities;
using DXP;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace CMPTEditor.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void TypeMappingsAreInverse()
        {
            Assert.Equal(ParamType.TYPE_STRING, DataHelper.ParameterTypeGUIDToParamType(TextType));
            // The loop relies on the enum values from Text to Time being contiguous; each must map
            // to a GUID and back to itself.
            for (var type = ParamType.Text; type <= ParamType.Time; type++)
            {
                Assert.Equal(type, DataHelper.ParameterTypeGUIDToParamType(DataHelper.ParamTypeToParameterTypeGUID(type)));
            }
            var modelTypes = new[] { ParamType.PCBLIB, ParamType.SCHLIB, ParamType.HarnessWiring, ParamType.HarnessLayout };
            // Model link types must survive the content type round trip in order.
            Assert.Equal(modelTypes, modelTypes.Select(t => DataHelper.ContentTypeGUIDToParamType(DataHelper.ParamTypeToContentTypeGUID(t))).ToArray());
            Assert.Equal(new[] { SystemType.ModelLink_Footprint, SystemType.ModelLink_Symbol, SystemType.ModelLink_HarnessConnectivity, SystemType.ModelLink_HarnessLayout },
                modelTypes.Select(DataHelper.GetModelLinkSystemType).ToArray());
        }

        [Fact]
        public void UnsupportedTypesThrow()
        {
            // The lower-case form of a known GUID is refused, so the lookup is case-sensitive.
            Assert.Throws<Exception>(() => DataHelper.ParameterTypeGUIDToParamType(TextType.ToLowerInvariant()));
            // A model link type has no parameter type GUID.
            Assert.Throws<Exception>(() => DataHelper.ParamTypeToParameterTypeGUID(ParamType.PCBLIB));
            // The message names the GUID that could not be mapped.
            Assert.Contains(TextType, Assert.Throws<Exception>(() => DataHelper.ContentTypeGUIDToParamType(TextType)).Message);
            Assert.Throws<Exception>(() => DataHelper.ParamTypeToContentTypeGUID(ParamType.Text));
            Assert.Throws<Exception>(() => DataHelper.GetModelLinkSystemType(ParamType.ComponentType));
        }

        [Fact]
        public void AnEmptyTemplateGetsTheFiveSystemRows()
        {
            // With no rows in the file, all five system rows are added, in an order different from
            // the Resistor's.
            var view = ViewOf(Open("Empty.CMPT", "<ComponentTemplate/>"));

            Assert.Equal(new[] { "PCBLIB", "SCHLIB", "ComponentType", "Comment", "Description" }, view.Parameters.Select(p => p.Name));
            Assert.Equal(new[] { SystemType.ModelLink_Footprint, SystemType.ModelLink_Symbol, SystemType.ComponentType, SystemType.Parameter_Comment, SystemType.Parameter_Description },
                view.Parameters.Select(p => p.SystemType).ToArray());
            Assert.All(view.Parameters, p => Assert.True(p.IsVisible));
        }

        [Fact]
        public void OnlyLifecyclesForComponentsAreOffered()
        {
            var view = ViewOf(Open("Resistor.CMPT", Resistor));

            // The footprint lifecycle is limited to another content type, so setting it leaves no
            // lifecycle selected, though the Resistor had one.
            view.SelectedLifeCycleDefinition = FootprintLifecycle;

            Assert.Null(view.SelectedLifeCycleDefinition);
        }

        [Fact]
        public void InfoFileGivesTheVaultOfATemplateWithoutOne()
        {
            // Each line is a path and its vault GUID; only the file name matches the opened file,
            // whose folder differs, and the lab vault is expected.
            Write("Library.Info", @"C:\Lib\Other.CMPT|VaultGUID=" + CompanyVault + "\n" + @"C:\Lib\NoVault.CMPT|VaultGUID=" + LabVault + "\n");

            Assert.Equal("Lab Server", ViewOf(Open("NoVault.CMPT", "<ComponentTemplate/>")).SelectedVault);
        }

        [Fact]
        public void MissingForeignAndOtherFilesAreRefusedAndClosed()
        {
            // Three refusals: a root other than ComponentTemplate, a file that does not exist and
            // a wrong extension.
            Open("Foreign.CMPT", "<Other/>");
            Client.OpenDocument(Path.Combine(Folder, "Missing.CMPT"));
            Open("Notes.txt", Resistor);

            // Lets queued work on the message loop run before the document list is checked.
            Application.DoEvents();

            Assert.Empty(Client.Documents);
            Assert.Contains("Error: Invalid file extension.", Output);
        }

        [Fact]
        public void CommandParametersNeedPairsWithUniqueKeys()
        {
            var view = Open("Resistor.CMPT", Resistor).Views[0];
            var commands = new Commands();
            // A pair with no '=' and a key given twice.
            var withoutEquals = "VaultGUID";
            var repeated = "Ext=cmpt|Ext=cmplib";

            Assert.Throws<IndexOutOfRangeException>(() => commands.Command_LinkDocumentToReleaseVault(view, ref withoutEquals));
            Assert.Throws<ArgumentException>(() => commands.Command_Import(view, ref repeated));
        }

        [Fact]
        public void DictionaryParametersStayBehindTheRefusedLicence()
        {
            var document = Open("Resistor.CMPT", Resistor);
            // The licence is refused, so the dictionary cannot be resolved and the parameter shows
            // as Unknown Dictionary.
            Assert.Equal("Unknown Dictionary", ViewOf(document).Parameters.Single(p => p.Name == "Case").Type.DisplayName);

            document.DoFileSave("CMPT");

            var saved = XDocument.Load(document.GetFileName()).Descendants("Parameter").Single(p => (string)p.Attribute("Name") == "Case");
            // The dictionary attributes are written back unchanged although the view could not
            // resolve them.
            Assert.Equal(new[] { "Dictionary", "DICT-1", "0603" }, new[] { "DefinitionType", "DefinitionGUID", "DefaultValue" }.Select(a => (string)saved.Attribute(a)));
            Assert.True(((CMPTServerDocument)document).Validate());
        }

        [Fact]
        public void ARowDeletedWithTheDeleteKeyMarksTheDocumentModified()
        {
            var document = Open("Resistor.CMPT", Resistor);
            // The view holds exactly one grid; its first row is the one deleted.
            var grid = ViewOf(document).Controls.OfType<DataGridView>().Single();
            // Opening a document prints no "modified" line.
            Assert.DoesNotContain("modified", Output);

            grid.Rows[0].Selected = true;
            // ProcessDataGridViewKey is protected, so the Delete key is sent by reflection.
            typeof(DataGridView).GetMethod("ProcessDataGridViewKey", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new KeyEventArgs(Keys.Delete) });

            // The Resistor shows seven rows, so one deletion leaves six.
            Assert.Equal(6, ViewOf(document).Parameters.Count);
            Assert.Contains("modified " + document.GetFileName(), Output);
        }

        [Fact]
        public void OnlyTextParametersWithADictionaryDefinitionAreDictionaries()
        {
            // The definition type is matched without regard to case.
            Assert.True(DictionariesManager.IsDictionary(ParamType.Text, "dictionary", "DICT-1"));
            // The instance overload takes the type GUID instead and works with a null manager.
            Assert.True(new DictionariesManager(null).IsDictionary(TextType, "Dictionary", "DICT-1"));
            Assert.False(DictionariesManager.IsDictionary(ParamType.Voltage, "Dictionary", "DICT-1"));
            Assert.False(DictionariesManager.IsDictionary(ParamType.Text, "Dictionary", string.Empty));
            Assert.False(DictionariesManager.IsDictionary(ParamType.Text, "List", "DICT-1"));
        }

        [Fact]
        public void DictionaryItemsStartWithAnEmptyEntry()
        {
            var known = new ParamTypeDictionaryWrapper(new PackageDictionary());
            // Built from a GUID and a lookup that finds nothing.
            var unknown = new ParamTypeDictionaryWrapper("DICT-1", () => null);

            // An empty entry is put before the dictionary's two items, giving three.
            Assert.Equal(new[] { string.Empty, "0603", "0805" }, known.DictionaryItems);
            Assert.Equal(3, known.DictionaryItems.Count);
            Assert.Equal("Packages", known.DisplayName);
            Assert.True(known.CanEdit);
            // An unresolved dictionary gets no empty entry and cannot be edited.
            Assert.Empty(unknown.DictionaryItems);
            Assert.Equal("Unknown Dictionary", unknown.DisplayName);
            Assert.False(unknown.CanEdit);
        }

        [Fact]
        public void ActionEntriesRunTheirActionAndTypeEntriesHaveNone()
        {
            ParamTypeWrapper performed = null;
            // An action entry passes itself to its action.
            var entry = new ParamTypeWrapper("Add new dictionary...", wrapper => performed = wrapper);

            entry.PerformCustomAction();

            Assert.Same(entry, performed);
            Assert.Equal("Add new dictionary...", entry.DisplayName);
            Assert.Equal("Voltage", new ParamTypeWrapper(ParamType.Voltage).DisplayName);
            // A type entry has no action, so performing one throws.
            Assert.Throws<NullReferenceException>(() => new ParamTypeWrapper(ParamType.Text).PerformCustomAction());
        }

        /// <summary>
        /// An in-memory dictionary of two package sizes that is also its own item list.
        /// </summary>
        private class PackageDictionary : IEDMS_DictionaryWrapper, IEDMS_DictionaryItemsWrapper
        {
            private readonly string[] items = { "0603", "0805" };

            public string GetGUID() => "DICT-1";
            public string GetName() => "Packages";
            public IEDMS_DictionaryItemsWrapper GetItems() => this;
            public int GetCount() => items.Length;
            public string GetItem(int index) => items[index];
        }
    }
}
