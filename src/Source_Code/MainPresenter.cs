/*
 * Acts as the presenter between an editor view and a component template object from the component
 * library manager, and answers the host's server document for that template. Initialize wires the
 * view's save, modify, import and export events, and SubscribeToServerEvents wires the document's
 * load, save, identity, import, export and validate callbacks. Loading fills the shared Template,
 * then UpdateUI pushes vault choices, lifecycle and revision lists, naming and the parameter grid
 * into the view. SaveToFile runs the other way: it reads the view's selections and grid back into
 * the template sections and writes the file. View must be set before Initialize, and
 * ServerDocument before subscribing or saving.
 */
using ComponentLib;
using CMPTEditor.Entities;
using CMPTEditor.Source_Code.Entities;
using CMPTEditor.Utilities;
using DXP;
using EDP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using static System.IO.Path;
using System.Linq;

namespace CMPTEditor.Source_Code
{
    /// <summary>
    /// Holds one lazily created template, the selected vault and the path used for vault lookup,
    /// shared by every load, save and validation path below.
    /// </summary>
    public class MainPresenter
    {
        private const string ComponentTypeTagFamilyGUID = "4D9E8D0B-5C9B-43FD-8668-DD6BDD97C109";
        /// <summary>
        /// These names serve twice: as the names of the default rows added by
        /// ValidateSystemParameter, and as the exact, case-sensitive names GetParamSystemType
        /// matches when a template is read back.
        /// </summary>
        public const string ParameterPcbLib = "PCBLIB";
        public const string ParameterSchLib = "SCHLIB";
        public const string ParameterComponentType = "ComponentType";
        public const string ParameterComment = "Comment";
        public const string ParameterDescription = "Description";
        /// <summary>
        /// Refilled from the vault manager on every LoadVaults call. Entries that come back null
        /// are skipped.
        /// </summary>
        List<IEDMS_Vault> vaults = new List<IEDMS_Vault>();
        /// <summary>
        /// Maps each lifecycle definition's HRID to its GUID. Keys are unique, so the first
        /// definition with a given HRID wins and later ones are skipped.
        /// </summary>
        Dictionary<string, string> lifecycleData = new Dictionary<string, string>();
        Dictionary<string, string> revisionData = new Dictionary<string, string>();
        private IComponentTemplate template;
        private IEDMS_Vault currentVault;
        /// <summary>
        /// Folder and name used to find the sibling .Info file when the template carries no vault
        /// GUID. It is set by SaveToFile and by a non-import Load.
        /// </summary>
        private string currentFilePath;

        /// <summary>
        /// Passed to FindContentTypeLink, so that definitions and schemes restricted per content
        /// type are kept only when they link to this content type.
        /// </summary>
        private const string ContentTypeAltiumComponent = "CB3C11C4-E317-11DF-B822-12313F0024A2";

        /// <summary>
        /// With validation, a missing global manager throws. Without it, null comes back so
        /// SaveToFile can return false quietly instead of raising an error.
        /// </summary>
        private static IComponentLibraryManager GetCmplibManager(bool needValidation = true)
        {
            IComponentLibraryManager cmplibManager = ComponentLib.GlobalVars.CmplibManager;
            if (needValidation && cmplibManager == null)
            {
                throw new ArgumentNullException("Failed to initialize CmplibManager");
            }
            return cmplibManager;
        }

        public IView View { get; set; }
        /// <summary>
        /// When true, Initialize fills the view with generated rows, SaveToFile reports success
        /// without writing, and UpdateUI does nothing.
        /// </summary>
        public bool TestMode { get; set; }
        private IEDMS_Vault CurrentVault
        {
            get => currentVault;
            set => currentVault = value;
        }
        /// <summary>
        /// Created on first access and then cached. Every load replaces its contents in place
        /// rather than swapping the object, so all handlers see the same template. First access
        /// throws if the library manager is absent.
        /// </summary>
        private IComponentTemplate Template => this.template != null ? this.template :
            (this.template = IComponentLibraryManagerHelper.CreateTemplate(GetCmplibManager()));

        private DictionariesManager dictionariesManager;

        /// <summary>
        /// Until a file is loaded this holds a manager built with a null vault GUID. Load replaces
        /// it with one built from the loaded template's vault GUID.
        /// </summary>
        private DictionariesManager DictionariesManager
        {
            get => dictionariesManager ?? (dictionariesManager = new DictionariesManager(null));
            set => dictionariesManager = value;
        }

        /// <summary>
        /// SaveToFile and Load call methods on this without checking for null. A missing document
        /// makes them fail into their catch blocks and return false.
        /// </summary>
        public CMPTServerDocument ServerDocument { get; set; }

        /// <summary>
        /// Probes ComponentTemplate1.CMPT, ComponentTemplate2.CMPT and so on in the all-users
        /// documents folder and returns the first path that doesn't exist. For example, with 1 and
        /// 2 present it returns ComponentTemplate3.CMPT. Nothing is created, so two calls made
        /// before either file is saved return the same path.
        /// </summary>
        public static string GenerateNewDocumentPath()
        {
            var clientAPI = IClientHelper.GetClientAPI(DXP.GlobalVars.Client);
            var allUserDocumentsPath = clientAPI.SpecialFolder_AltiumAllUserDocuments();

            int i = 0;
            string newTemplateName;
            string newTemplatePath;
            do
            {
                i++;
                newTemplateName = "ComponentTemplate" + i;
                newTemplatePath = Combine(allUserDocumentsPath, newTemplateName + ".CMPT");
            } while (File.Exists(newTemplatePath));
            return newTemplatePath;
        }

        /// <summary>
        /// Throws if View is null. Handlers are added on every call, so calling this twice delivers
        /// each view event twice.
        /// </summary>
        public void Initialize()
        {
            if (View == null)
            {
                throw new ArgumentException("View is absent");
            }
            if (TestMode)
            {
                // The dictionaries are cleared first because GenerateTestData uses Add, which
                // throws on a key that is already present.
                lifecycleData.Clear();
                revisionData.Clear();
                var gridData = new BindingList<ParameterWrapper>();
                GenerateTestData(lifecycleData, revisionData, gridData);
                View.LoadLifeCycleDefinitions(lifecycleData);
                View.LoadRevisionNaming(revisionData);
                View.Parameters = gridData;
                LoadVaults();
            }

            View.OnSaveShortcut += View_OnSaveShortcut;
            View.OnModified += View_OnModified;
            View.OnImport += View_OnImport;
            View.OnExport += View_OnExport;
        }

        /// <summary>
        /// Produces ten rows. Odd indices are read-only, visible and not required; even ones are
        /// required, hidden and editable. For i = 3 the row is read-only, visible and not required,
        /// with default "Default value 3".
        /// </summary>
        private static void GenerateTestData(Dictionary<string, string> lifecycleData, Dictionary<string, string> revisionData, BindingList<ParameterWrapper> gridData)
        {
            for (int i = 0; i < 10; i++)
            {
                lifecycleData.Add("Lifecycle " + i, i.ToString());
                revisionData.Add("_revisionData " + i, i.ToString());
                var parameter = new ParameterWrapper();
                parameter.Name = "ParameterWrapper " + i;
                var isOdd = i % 2 == 1;
                parameter.IsReadOnly = isOdd;
                parameter.IsRequired = !isOdd;
                parameter.IsVisible = isOdd;
                parameter.DefaultValue = "Default value " + i;
                parameter.Description = ParameterDescription + i;
                gridData.Add(parameter);
            }
        }

        /// <summary>
        /// Marks the document dirty. It does nothing when no server document is attached.
        /// View_OnImport also calls it directly.
        /// </summary>
        private void View_OnModified(object sender, EventArgs e)
        {
            if (ServerDocument != null) ServerDocument.SetModified(true);
        }

        /// <summary>
        /// The save goes through the server document with the "CMPT" kind rather than calling
        /// SaveToFile here. Notifications carrying the document are broadcast immediately before it
        /// (code 29) and immediately after it (code 10).
        /// </summary>
        private void View_OnSaveShortcut(object sender, EventArgs e)
        {
            if (ServerDocument == null) return;

            void broadcastDocumentNotification(int notificationCode)
            {
                DXP.GlobalVars.Client.BroadcastNotification(new DocumentNotification(notificationCode, ServerDocument));
            }

            broadcastDocumentNotification(29);

            ServerDocument.DoFileSave("CMPT");

            broadcastDocumentNotification(10);
        }

        /// <summary>
        /// Load clears the modified flag, so the flag is raised again afterwards. Otherwise the
        /// imported content would look already saved even though the document's file wasn't
        /// written.
        /// </summary>
        private void View_OnImport(object sender, FileSystemEventArgs e)
        {
            Load(e.FullPath, true);
            View_OnModified(sender, e);
        }

        /// <summary>
        /// Writes to the path the user chose rather than the document's own file.
        /// </summary>
        private void View_OnExport(object sender, FileSystemEventArgs e)
        {
            SaveToFile(e.FullPath);
        }

        /// <summary>
        /// An empty path falls back to the document's file name. It returns false when the library
        /// manager is missing, no path can be found, or any step throws; in that last case the full
        /// exception text is shown. Each template section below must exist, or the save aborts
        /// through the catch.
        /// </summary>
        public bool SaveToFile(string filePath = "")
        {
            var result = false;
            if (TestMode) return true;

            try
            {
                if (GetCmplibManager(false) == null)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(filePath))
                    filePath = ServerDocument.GetFileName();
                if (string.IsNullOrWhiteSpace(filePath))
                    return false;
                // Runs before any View property is read, so every value below is read after this
                // call.
                View.ForceSave();

                // Recorded before LoadVaults so that the .Info lookup, if needed, searches next to
                // the file being written.
                currentFilePath = filePath;
                if (CurrentVault == null)
                    LoadVaults();

                Template.SetVersion("2.0.2"); //Требуемая для работы плагина версия шаблона

                IComponentTemplateVault vault = IComponentTemplateHelper.GetTargetVault(Template);
                if (vault != null)
                {
                    vault.SetAllowOverride(View.AllowOverrideVaults);
                    if (CurrentVault != null)
                    {
                        // The vault GUID is written to both the template and its vault section
                        // only when a vault is resolved. Otherwise both keep their earlier values.
                        this.Template.SetVaultGUID(this.CurrentVault.GetVaultGUID());
                        vault.SetVaultGUID(this.CurrentVault.GetVaultGUID());
                    }
                }
                else
                {
                    throw new Exception("Can't fetch IComponentTemplateVault object");
                }

                // The selection must be a LifeCycleDefinitionItem, or the cast throws and the
                // catch reports it. No selection writes an empty GUID.
                String guid = this.View.SelectedLifeCycleDefinition != null ? ((LifeCycleDefinitionItem)this.View.SelectedLifeCycleDefinition).Guid : String.Empty;
                IComponentTemplateLifecyleDefinition lifeCycle = IComponentTemplateHelper.GetLifecycleDefinition(Template);
                if (lifeCycle != null)
                {
                    lifeCycle.SetLifecycleDefinitionGUID(guid);
                    lifeCycle.SetAllowOverride(this.View.AllowOverrideLifecycle);
                }
                else
                {
                    throw new Exception("Can't fetch IComponentTemplateLifecyleDefinition object");
                }

                // The naming template is stored as the view's string itself, reusing the guid
                // variable. It is not looked up.
                guid = this.View.SelectedComponentNaming;
                IComponentTemplateItemNamingTemplate nameScheme = IComponentTemplateHelper.GetItemNamingTemplate(Template);
                if (nameScheme != null)
                {
                    nameScheme.SetItemNamingTemplate(guid);
                    nameScheme.SetAllowOverride(this.View.AllowOverrideComponentNaming);
                }
                else
                {
                    throw new Exception("Can't fetch IComponentTemplateItemNamingTemplate object");
                }

                guid = (this.View.SelectedRevisionNaming != null) ? ((RevisionNamingItem)this.View.SelectedRevisionNaming).Guid : String.Empty;
                IComponentTemplateRevisionNamingScheme revisionScheme = IComponentTemplateHelper.GetRevisionNamingScheme(Template);
                if (revisionScheme != null)
                {
                    revisionScheme.SetRevisionNamingSchemeGUID(guid);
                    revisionScheme.SetAllowOverride(this.View.AllowOverrideRevisionNaming);
                }
                else
                {
                    throw new Exception("Can't fetch IComponentTemplateRevisionNamingScheme object");
                }

                IComponentTemplateDefaultFolder defaultFolder = IComponentTemplateHelper.GetDefaultFolder(Template);
                if (defaultFolder != null)
                {
                    defaultFolder.SetDefaultFolderGUID(this.View.SelectedDefaultFolder);
                    defaultFolder.SetAllowOverride(this.View.AllowOverrideDefaultFolder);
                }
                else
                {
                    throw new Exception("Can't fetch IComponentTemplateDefaultFolder object");
                }

                // All three lists are emptied and rebuilt from the grid, so rows deleted in the
                // view disappear from the file. A null grid leaves all three empty.
                IComponentTemplateHelper.GetParameters(Template).Clear();
                IComponentTemplateHelper.GetModelLinks(Template).Clear();
                IComponentTemplateHelper.GetComponentTypes(Template).Clear();

                BindingList<ParameterWrapper> gridData = this.View.Parameters;
                if (gridData != null)
                {
                    // Rows are split by SystemType: default, Comment and Description rows become
                    // parameters, the four model-link kinds become model links, and ComponentType
                    // rows become component types. A row matching none of the three filters isn't
                    // saved.
                    foreach (ParameterWrapper item in gridData.Where(p => p.SystemType == SystemType.Default || p.SystemType == SystemType.Parameter_Comment || p.SystemType == SystemType.Parameter_Description))
                    {
                        IComponentTemplateParameter parameter = IComponentLibraryManagerHelper.CreateTemplateParameter(GetCmplibManager());
                        UpdateParameter(parameter, item);
                        IComponentTemplateHelper.GetParameters(Template).Add(parameter);
                    }
                    foreach (ParameterWrapper item in gridData.Where(p => p.SystemType == SystemType.ModelLink_Symbol || p.SystemType == SystemType.ModelLink_Footprint || p.SystemType == SystemType.ModelLink_HarnessConnectivity || p.SystemType == SystemType.ModelLink_HarnessLayout))
                    {
                        IComponentTemplateModelLink modelLink = IComponentLibraryManagerHelper.CreateTemplateModelLink(GetCmplibManager());
                        UpdateModelLink(modelLink, item);
                        IComponentTemplateHelper.GetModelLinks(Template).Add(modelLink);
                    }
                    foreach (ParameterWrapper item in gridData.Where(p => p.SystemType == SystemType.ComponentType))
                    {
                        IComponentTemplateComponentType componentType = IComponentLibraryManagerHelper.CreateTemplateComponentType(GetCmplibManager());
                        UpdateComponentType(componentType, item);
                        IComponentTemplateHelper.GetComponentTypes(Template).Add(componentType);
                    }
                }

                result = Template.SaveComponentTemplateToFile(filePath);
                // Only a successful save of the document's own file clears the modified flag; an
                // export to another file leaves it as it was.
                if (result && string.Equals(filePath, ServerDocument.GetFileName(), StringComparison.OrdinalIgnoreCase))
                    ServerDocument.SetModified(false);
            }
            catch (Exception ex)
            {
                result = false;
                ShowMessage(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// Does nothing in test mode. Otherwise it refreshes vault data, hands the dictionaries
        /// manager to the view, and rebuilds the grid from the template in this order: component
        /// types, model links, parameters, then any missing system rows.
        /// </summary>
        private void UpdateUI()
        {
            if (TestMode) return;

            LoadVaults();

            lifecycleData.Clear();
            revisionData.Clear();
            LoadVaultData();

            View.DictionariesManager = DictionariesManager;

            IComponentTemplateItemNamingTemplate compName = IComponentTemplateHelper.GetItemNamingTemplate(Template);
            // Falls back to the default naming when the template has no naming section or its
            // value is blank, so the view never shows an empty naming scheme.
            var component = compName == null
                ? DataHelper.DefaultComponentNaming
                : string.IsNullOrWhiteSpace(compName.GetItemNamingTemplate())
                    ? DataHelper.DefaultComponentNaming
                    : compName.GetItemNamingTemplate();

            // The override flag is only copied when the section exists; otherwise the view keeps
            // its previous value.
            if (compName != null) View.AllowOverrideComponentNaming = compName.GetAllowOverride();
            View.SelectedComponentNaming = component;

            BindingList<ParameterWrapper> dataSourceParameters = new BindingList<ParameterWrapper>();

            IComponentTemplateVault vault = IComponentTemplateHelper.GetTargetVault(Template);
            if (vault != null)
            {
                View.AllowOverrideVaults = vault.GetAllowOverride();
            }

            IComponentTemplateComponentTypeList componentTypes = IComponentTemplateHelper.GetComponentTypes(Template);
            // Component types are always shown with ParamType.ComponentType, whatever data type
            // string they carry.
            for (int i = 0; i < componentTypes.GetCount(); i++)
            {
                IComponentTemplateComponentType tempComponentType = IComponentTemplateComponentTypeListHelper.Get(componentTypes, i);
                ParameterWrapper p = new ParameterWrapper
                {
                    Name = tempComponentType.GetName(),
                    Description = tempComponentType.GetDescription(),
                    DefaultValue = tempComponentType.GetDefaultValue(),
                    Type = new ParamTypeWrapper(ParamType.ComponentType),
                    IsReadOnly = tempComponentType.GetIsReadOnly(),
                    IsRequired = tempComponentType.GetIsRequired(),
                    IsVisible = !tempComponentType.GetIsHidden(),
                    SystemType = SystemType.ComponentType
                };
                dataSourceParameters.Add(p);
            }

            IComponentTemplateModelLinkList modelLinks = IComponentTemplateHelper.GetModelLinks(Template);
            // The content-type GUID is turned into a ParamType, and that ParamType picks the
            // model-link SystemType, so the save step later files the row back among the model
            // links.
            for (int i = 0; i < modelLinks.GetCount(); i++)
            {
                var tempModelLink = IComponentTemplateModelLinkListHelper.Get(modelLinks, i);
                ParameterWrapper p = new ParameterWrapper
                {
                    Name = tempModelLink.GetName(),
                    Description = tempModelLink.GetDescription(),
                    DefaultValue = tempModelLink.GetDefaultValue(),
                    Type = new ParamTypeWrapper(DataHelper.ContentTypeGUIDToParamType(tempModelLink.GetDataType())),
                    IsReadOnly = tempModelLink.GetIsReadOnly(),
                    IsRequired = tempModelLink.GetIsRequired(),
                    IsVisible = !tempModelLink.GetIsHidden(),
                    SystemType = DataHelper.GetModelLinkSystemType(DataHelper.ContentTypeGUIDToParamType(tempModelLink.GetDataType()))
                };
                dataSourceParameters.Add(p);
            }

            IComponentTemplateParameterList parameters = IComponentTemplateHelper.GetParameters(Template);
            for (int i = 0; i < parameters.GetCount(); i++)
            {
                // SystemType comes from the parameter's name alone, so only a parameter named
                // exactly Comment or Description becomes a system row.
                IComponentTemplateParameter tempParam = IComponentTemplateParameterListHelper.Get(parameters, i);
                //Create Wrapped Parameter
                ParameterWrapper p = new ParameterWrapper
                {
                    Name = tempParam.GetName(),
                    Description = tempParam.GetDescription(),
                    DefaultValue = IComponentTemplateParameterHelper.GetDefaultValue(tempParam).GetAsString(),
                    DefinitionType = tempParam.GetDefinitionType(),
                    DefinitionGUID = tempParam.GetDefinitionGUID(),
                    IsReadOnly = tempParam.GetIsReadOnly(),
                    IsRequired = tempParam.GetIsRequired(),
                    IsVisible = !tempParam.GetIsHidden(),
                    SystemType = GetParamSystemType(tempParam.GetName())
                };

                // Dictionary-backed parameters get a lambda rather than the manager itself. The
                // lambda reads the property each time, so it sees a manager that a later Load
                // replaced.
                ParamType paramType = DataHelper.ParameterTypeGUIDToParamType(tempParam.GetParamType());
                var isDictionary = DictionariesManager.IsDictionary(paramType, tempParam.GetDefinitionType(), tempParam.GetDefinitionGUID());
                p.Type = isDictionary
                    ? new ParamTypeDictionaryWrapper(p.DefinitionGUID, () => DictionariesManager)
                    : new ParamTypeWrapper(paramType);
                dataSourceParameters.Add(p);
            }
            // Runs after all three lists are read, so default rows are added only for system kinds
            // the template really lacks.
            ValidateSystemParameter(dataSourceParameters);
            View.Parameters = dataSourceParameters;
        }

        /// <summary>
        /// Appends one default row for each of five system kinds that has no row yet. Existing rows
        /// are untouched, and added rows have no default value and are not required. A template
        /// holding only a Comment parameter gains PCBLIB, SCHLIB, ComponentType and Description
        /// rows.
        /// </summary>
        private void ValidateSystemParameter(ICollection<ParameterWrapper> dataSourceParameters)
        {
            if (!dataSourceParameters.Any(p => p.SystemType == SystemType.ModelLink_Footprint))
            {
                dataSourceParameters.Add(new ParameterWrapper()
                {
                    Name = ParameterPcbLib,
                    Type = new ParamTypeWrapper(ParamType.PCBLIB),
                    SystemType = SystemType.ModelLink_Footprint,
                    IsVisible = true
                });
            }

            if (dataSourceParameters.All(p => p.SystemType != SystemType.ModelLink_Symbol))
            {
                dataSourceParameters.Add(new ParameterWrapper()
                {
                    Name = ParameterSchLib,
                    Type = new ParamTypeWrapper(ParamType.SCHLIB),
                    SystemType = SystemType.ModelLink_Symbol,
                    IsVisible = true
                });
            }

            if (dataSourceParameters.All(p => p.SystemType != SystemType.ComponentType))
            {
                dataSourceParameters.Add(new ParameterWrapper()
                {
                    Name = ParameterComponentType,
                    Type = new ParamTypeWrapper(ParamType.ComponentType),
                    SystemType = SystemType.ComponentType,
                    IsVisible = true
                });
            }

            if (dataSourceParameters.All(p => p.SystemType != SystemType.Parameter_Comment))
            {
                dataSourceParameters.Add(new ParameterWrapper()
                {
                    Name = ParameterComment,
                    Type = new ParamTypeWrapper(ParamType.Text),
                    SystemType = SystemType.Parameter_Comment,
                    IsVisible = true
                });
            }

            if (dataSourceParameters.All(p => p.SystemType != SystemType.Parameter_Description))
            {
                dataSourceParameters.Add(new ParameterWrapper()
                {
                    Name = ParameterDescription,
                    Type = new ParamTypeWrapper(ParamType.Text),
                    SystemType = SystemType.Parameter_Description,
                    IsVisible = true
                });
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive: "comment" stays Default and is saved among the
        /// ordinary parameters.
        /// </summary>
        private SystemType GetParamSystemType(string paramName)
        {
            SystemType result = SystemType.Default;
            switch (paramName)
            {
                case ParameterComment:
                    result = SystemType.Parameter_Comment;
                    break;
                case ParameterDescription:
                    result = SystemType.Parameter_Description;
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Clears both maps. When a vault is selected, it fetches lifecycle definitions and
        /// revision naming schemes through one async context and refills the maps. Without a vault
        /// the view's lists are not reloaded. The template's current selections and override flags
        /// are pushed to the view in either case.
        /// </summary>
        private void LoadVaultData()
        {
            lifecycleData.Clear();
            revisionData.Clear();
            if (CurrentVault != null)
            {
                var flags = new TEDMS_VaultFlagSet(TEDMS_VaultFlag.FetchAllLifeCycles, default(TEDMS_VaultFlag));
                var asyncContext = IEDMS_VaultHelper.CreateAsyncContext(CurrentVault);
                var lifeCycleResult = IEDMS_VaultHelper.GetAllLifeCycleDefinitions(CurrentVault, flags, null, asyncContext);
                var definitions = IULB_LifeCycleDefinitionsResultHelper.GetLifeCycleDefinitions(lifeCycleResult);
                IEDM_AsyncResultHelper.GetOutput(lifeCycleResult).GetSuccess();
                for (int i = 0; i < definitions.GetCount(); i++)
                {
                    // Three skips apply in turn: entries that aren't definitions, HRIDs already
                    // added (the first one wins), and definitions controlled per content type that
                    // have no link to the component content type.
                    if (!(definitions.Get(i) is IULB_LifeCycleDefinition definition)) continue;
                    if (lifecycleData.ContainsKey(definition.GetHRID())) continue;
                    if (definition.GetControlPerContentType() &&
                        IULB_LifeCycleDefinitionHelper.FindContentTypeLink(definition, ContentTypeAltiumComponent) ==
                        null)
                        continue;
                    lifecycleData.Add(definition.GetHRID(), definition.GetGUID());
                }

                IInterfaceList revisionRules = IULB_RevisionNamingSchemesResultHelper.GetRevisionNamingSchemes(IEDMS_VaultHelper.GetAllRevisionNamingSchemes(CurrentVault, flags, null, asyncContext));
                for (int i = 0; i < revisionRules.GetCount(); i++)
                {
                    // The same three filters as for lifecycles, applied to the revision naming
                    // schemes.
                    if (!(revisionRules.Get(i) is IULB_RevisionNamingScheme revisionRule)) continue;
                    if (revisionData.ContainsKey(revisionRule.GetHRID())) continue;
                    if (revisionRule.GetControlPerContentType() && IULB_RevisionNamingSchemeHelper.FindContentTypeLink(revisionRule, ContentTypeAltiumComponent) == null) continue;
                    revisionData.Add(revisionRule.GetHRID(), revisionRule.GetGUID());
                }

                View.LoadLifeCycleDefinitions(lifecycleData);
                View.LoadRevisionNaming(revisionData);
            }
            // Each section is pushed only if the template has it, so a missing section leaves the
            // view's previous value in place.
            IComponentTemplateLifecyleDefinition lifeCycle = IComponentTemplateHelper.GetLifecycleDefinition(Template);
            if (lifeCycle != null)
            {
                View.AllowOverrideLifecycle = lifeCycle.GetAllowOverride();
                View.SelectedLifeCycleDefinition = lifeCycle.GetLifecycleDefinitionGUID();
            }

            IComponentTemplateRevisionNamingScheme revisionScheme = IComponentTemplateHelper.GetRevisionNamingScheme(Template);
            if (revisionScheme != null)
            {
                View.AllowOverrideRevisionNaming = revisionScheme.GetAllowOverride();
                View.SelectedRevisionNaming = revisionScheme.GetRevisionNamingSchemeGUID();
            }

            IComponentTemplateDefaultFolder defaultFolder = IComponentTemplateHelper.GetDefaultFolder(Template);
            if (defaultFolder != null)
            {
                View.AllowOverrideDefaultFolder = defaultFolder.GetAllowOverride();
                View.SelectedDefaultFolder = defaultFolder.GetDefaultFolderGUID();
            }
        }

        /// <summary>
        /// Lists installed vaults, then resolves the current vault: first by the template's vault
        /// GUID, then by the GUID in the .Info file, both compared case-insensitively. With no
        /// vaults installed, CurrentVault and the view's vault fields are left as they were. It
        /// always ends by reloading vault data.
        /// </summary>
        private void LoadVaults()
        {
            IEDMS_VaultManager vmanager = Utils.GetVaultManager();
            int vaultCount = vmanager.GetInstalledVaultCount();
            vaults.Clear();
            for (int i = 0; i < vaultCount; i++)
            {
                IEDMS_Vault vault = IEDMS_VaultManagerHelper.GetInstalledVault(vmanager, i);
                if (vault != null)
                {
                    vaults.Add(vault);
                }
            }
            if (vaults.Count > 0)
            {
                CurrentVault = null;
                if (CurrentVault == null && !string.IsNullOrWhiteSpace(Template.GetVaultGUID()))
                    CurrentVault = vaults.FirstOrDefault(i => i.GetVaultGUID().Equals(Template.GetVaultGUID(), StringComparison.InvariantCultureIgnoreCase));
                if (CurrentVault == null)
                {
                    var vaultGuid = ExtractVaultGuidFromInfoFile(currentFilePath);
                    if (!string.IsNullOrWhiteSpace(vaultGuid))
                        CurrentVault = vaults.FirstOrDefault(i => i.GetVaultGUID().Equals(vaultGuid, StringComparison.InvariantCultureIgnoreCase));
                }
                View.CurrentVault = CurrentVault;
                View.SelectedVault = (CurrentVault != null) ? CurrentVault.GetHRID() : string.Empty;
            }
            LoadVaultData();
        }

        /// <summary>
        /// Looks in the document's folder for the first file whose name ends with ".Info". It reads
        /// the first line that contains a backslash, the document name and "VaultGUID=", followed
        /// by 36 characters that parse as a GUID. The GUID is returned in Guid.ToString form. Any
        /// exception, including a line too short for the substring, yields an empty string.
        /// </summary>
        string ExtractVaultGuidFromInfoFile(string currentFilePath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(currentFilePath)) return string.Empty;
                var documentName = GetFileName(currentFilePath);
                // Directory.GetFiles returns files in no guaranteed order, so with several .Info
                // files it is not fixed which one is read.
                var infoFilePath = Directory.GetFiles(GetDirectoryName(currentFilePath)).FirstOrDefault(i => GetFileName(i).EndsWith(".Info"));
                if (infoFilePath != null)
                {
                    var vaultGuidLabel = "VaultGUID=";
                    var infoFileLines = File.ReadAllLines(infoFilePath);
                    foreach (var rowString in infoFileLines)
                    {
                        if (!rowString.Contains(@"\" + documentName)) continue;
                        var vaultGuidIndex = rowString.IndexOf(vaultGuidLabel, StringComparison.Ordinal);
                        if (vaultGuidIndex < 0) continue;
                        if (Guid.TryParse(rowString.Substring(vaultGuidIndex + vaultGuidLabel.Length, 36), out Guid guid))
                            return guid.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// The data type is stored as the enum name and the parameter type as its GUID. Hidden is
        /// the inverse of visible, and the definition type and GUID come from the Type wrapper
        /// rather than the row's own fields.
        /// </summary>
        private void UpdateParameter(IComponentTemplateParameter parameter, ParameterWrapper updatedParameter)
        {
            parameter.SetName(updatedParameter.Name);
            parameter.SetDataType(updatedParameter.Type.Type.ToString());
            parameter.SetParamType(DataHelper.ParamTypeToParameterTypeGUID(updatedParameter.Type.Type));
            parameter.SetDescription(updatedParameter.Description);
            parameter.SetIsReadOnly(updatedParameter.IsReadOnly);
            parameter.SetIsHidden(!updatedParameter.IsVisible);
            parameter.SetIsRequired(updatedParameter.IsRequired);
            IComponentTemplateParameterHelper.GetDefaultValue(parameter).SetAsString(updatedParameter.DefaultValue);
            parameter.SetDefinitionType(updatedParameter.Type.DefinitionType);
            parameter.SetDefinitionGUID(updatedParameter.Type.DefinitionGUID);
        }

        /// <summary>
        /// The model link's data type is the content-type GUID mapped from the row's ParamType.
        /// UpdateUI maps it back the other way when loading.
        /// </summary>
        private void UpdateModelLink(IComponentTemplateModelLink modelLink, ParameterWrapper updatedParameter)
        {
            modelLink.SetName(updatedParameter.Name);
            modelLink.SetDataType(DataHelper.ParamTypeToContentTypeGUID(updatedParameter.Type.Type));
            modelLink.SetDescription(updatedParameter.Description);
            modelLink.SetIsReadOnly(updatedParameter.IsReadOnly);
            modelLink.SetIsHidden(!updatedParameter.IsVisible);
            modelLink.SetIsRequired(updatedParameter.IsRequired);
            modelLink.SetDefaultValue(updatedParameter.DefaultValue);
        }

        /// <summary>
        /// Component types store the enum name as their data type and carry no parameter-type GUID.
        /// </summary>
        private void UpdateComponentType(IComponentTemplateComponentType componentType, ParameterWrapper updatedParameter)
        {
            componentType.SetName(updatedParameter.Name);
            componentType.SetDataType(updatedParameter.Type.Type.ToString());
            componentType.SetDescription(updatedParameter.Description);
            componentType.SetIsReadOnly(updatedParameter.IsReadOnly);
            componentType.SetIsHidden(!updatedParameter.IsVisible);
            componentType.SetIsRequired(updatedParameter.IsRequired);
            componentType.SetDefaultValue(updatedParameter.DefaultValue);
        }

        /// <summary>
        /// The template's vault, item and revision GUIDs are captured before loading, because
        /// loading overwrites them. Files other than .cmpt or .cmplib (compared case-insensitively)
        /// throw. The error is shown in a dialog and false is returned. A loader that returns false
        /// ends the method without touching the UI.
        /// </summary>
        private bool Load(string filePath, bool import = false)
        {
            try
            {
                string vaultGUID = Template.GetVaultGUID();
                string itemGUID = Template.GetItemGUID();
                string revisionGUID = Template.GetRevisionGUID();
                string extension = GetExtension(filePath);
                if (extension.Equals(".cmpt", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (!Template.LoadComponentTemplateFromFile(filePath))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!extension.Equals(".cmplib", StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new Exception("Invalid file extension.");
                    }
                    if (!Template.LoadComponentTemplateFromCmpLibFile(filePath))
                    {
                        return false;
                    }
                }

                // Built from the loaded file's vault GUID, before the import branch restores the
                // old one. An import into a document linked to another vault therefore keeps that
                // document's vault GUID but builds dictionaries for the imported file's vault.
                DictionariesManager = new DictionariesManager(Template.GetVaultGUID());
                if (import)
                {
                    // On import, each previous GUID that was non-empty is put back, so the
                    // document keeps its vault identity while taking the imported content.
                    if (!string.IsNullOrEmpty(vaultGUID))
                    {
                        Template.SetVaultGUID(vaultGUID);
                    }
                    if (!string.IsNullOrEmpty(itemGUID))
                    {
                        Template.SetItemGUID(itemGUID);
                    }
                    if (!string.IsNullOrEmpty(revisionGUID))
                    {
                        Template.SetRevisionGUID(revisionGUID);
                    }
                }
                else
                {
                    // An imported file is not the document's own, so only an ordinary load moves
                    // the .Info lookup to the loaded file's path.
                    currentFilePath = filePath;
                }
                // The flag is cleared before the UI is rebuilt. View_OnImport raises it again
                // afterwards for imports.
                ServerDocument.SetModified(false);
                UpdateUI();
                return true;
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Loads a vault revision into the template and refreshes the view. The loader's result is
        /// not checked, and the dictionaries manager and modified flag are left as they were.
        /// </summary>
        private void Load(string vaultGUID, string revisionGUID)
        {
            try
            {
                Template.LoadComponentTemplateFromRevisionGUID(vaultGUID, revisionGUID);
                UpdateUI();
            }
            catch (Exception ex)
            {
                DialogHelper.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Returns only the file name, which keys this document's entries in the messages panel.
        /// With no server document it passes null to Path.GetFileName, which returns null.
        /// </summary>
        private string GetDocumentFileName()
        {
            return GetFileName(ServerDocument?.GetFileName());
        }

        /// <summary>
        /// The host checks the template's item naming template; a null one is passed when the
        /// section is missing. On failure it adds a fatal-error message at error-level image index
        /// 3 and returns false.
        /// </summary>
        private bool ValidateNamingScheme(IDXPMessagesManager messagesManager)
        {
            var namingScheme = Template == null ? null : IComponentTemplateHelper.GetItemNamingTemplate(Template)?.GetItemNamingTemplate();
            var isValidNamingScheme = DXP.GlobalVars.EDesignData.ValidateNamingScheme(namingScheme);
            if (!isValidNamingScheme)
            {
                messagesManager?.AddMessage("[Fatal Error]", "Component naming scheme should contains enumerated token (like " + DataHelper.DefaultComponentNaming + ")", "Component Template Validator", GetDocumentFileName(), string.Empty, string.Empty, DXPConstant.ImageIndexErrorLevels[3], false, string.Empty, string.Empty);
            }

            return isValidNamingScheme;
        }

        /// <summary>
        /// Only dictionary-backed parameters are checked. An empty default value passes, and any
        /// other value must be accepted by the dictionaries manager for the parameter's definition
        /// GUID.
        /// </summary>
        private bool ValidateTemplateParameter(IDXPMessagesManager messagesManager, IComponentTemplateParameter parameter)
        {
            var isDictionary = DictionariesManager?.IsDictionary(parameter.GetParamType(), parameter.GetDefinitionType(), parameter.GetDefinitionGUID()) ?? false;
            if (!isDictionary) return true;

            var checkedValue = IComponentTemplateParameterHelper.GetDefaultValue(parameter)?.GetAsString();

            var isValidParam = string.IsNullOrEmpty(checkedValue)
                || DictionariesManager == null
                || DictionariesManager.ValidateValue(parameter.GetDefinitionGUID(), checkedValue);

            if (!isValidParam)
            {
                messagesManager?.AddMessage("[Fatal Error]", "Parameter \"" + parameter.GetName() +
                    "\" has an unacceptable value: " + checkedValue, "Component Template Validator", GetDocumentFileName(),
                    string.Empty, string.Empty, DXPConstant.ImageIndexErrorLevels[3], false, string.Empty, string.Empty);
            }

            return isValidParam;
        }

        /// <summary>
        /// Returns true without checking when dictionaries are not supported or not allowed.
        /// </summary>
        private bool ValidateTemplateParameters(IDXPMessagesManager messagesManager)
        {
            if (DictionariesManager == null || !DictionariesManager.IsDictionariesSupportedAndAllowed) return true;

            var paramList = Template == null ? null : IComponentTemplateHelper.GetParameters(Template);
            if (paramList == null) return true;

            var isValidParams = true;
            var paramsCount = paramList.GetCount();
            for (var i = 0; i < paramsCount; i++)
            {
                var parameter = IComponentTemplateParameterListHelper.Get(paramList, i);
                // The call comes before the && so every parameter is checked and reported. With
                // three parameters where the second is invalid, all three are validated and the
                // result is false.
                isValidParams = ValidateTemplateParameter(messagesManager, parameter) && isValidParams;
            }

            return isValidParams;
        }

        /// <summary>
        /// Does nothing without a server document. As with Initialize, repeated calls attach each
        /// handler again.
        /// </summary>
        public void SubscribeToServerEvents()
        {
            if (ServerDocument == null) return;

            ServerDocument.OnFileSave += ServerDocument_OnFileSave;
            ServerDocument.OnFileLoad += ServerDocument_OnFileLoad;
            ServerDocument.OnLinkToVault += ServerDocument_OnLinkToVault;
            ServerDocument.OnSetVaultGuid += ServerDocument_OnSetVaultGuid;
            ServerDocument.OnSetItemGuid += ServerDocument_OnSetItemGuid;
            ServerDocument.OnSetRevisionGuid += ServerDocument_OnSetRevisionGuid;
            ServerDocument.OnGetVaultGuid += ServerDocument_OnGetVaultGuid;
            ServerDocument.OnGetItemGuid += ServerDocument_OnGetItemGuid;
            ServerDocument.OnGetRevisionGuid += ServerDocument_OnGetRevisionGuid;
            ServerDocument.OnImport += ServerDocument_OnImport;
            ServerDocument.OnExport += ServerDocument_OnExport;
            ServerDocument.OnValidate += ServerDocument_OnValidate;
        }

        /// <summary>
        /// Overwrites all three identity GUIDs on the template in memory. They reach the file only
        /// on the next save.
        /// </summary>
        public void ServerDocument_OnLinkToVault(object sender, ServerDocumentLinkToVaultEventArgs e)
        {
            Template.SetVaultGUID(e.VaultGUID);
            Template.SetItemGUID(e.ItemGUID);
            Template.SetRevisionGUID(e.RevisionGUID);
        }

        public void ServerDocument_OnSetVaultGuid(object sender, string guid)
        {
            Template.SetVaultGUID(guid);
        }

        public void ServerDocument_OnSetItemGuid(object sender, string guid)
        {
            Template.SetItemGUID(guid);
        }

        public void ServerDocument_OnSetRevisionGuid(object sender, string guid)
        {
            Template.SetRevisionGUID(guid);
        }

        public string ServerDocument_OnGetVaultGuid(object sender)
        {
            return Template.GetVaultGUID();
        }

        /// <summary>
        /// Clears this document's earlier messages, then runs both checks. Each result is stored
        /// separately, so both always run and both report. The message view is opened only when
        /// either check fails.
        /// </summary>
        public bool ServerDocument_OnValidate(object sender)
        {
            var workSpace = DXP.GlobalVars.DXPWorkSpace;
            var messagesManager = workSpace == null ? null : IDXPWorkSpaceHelper.DM_MessagesManager(workSpace);
            messagesManager?.ClearMessagesForDocument(GetDocumentFileName());

            var isValidNamingScheme = ValidateNamingScheme(messagesManager);
            var isValidParams = ValidateTemplateParameters(messagesManager);

            var result = isValidNamingScheme && isValidParams;
            if (!result) DXP.GlobalVars.DXPWorkSpace?.DM_ShowMessageView();

            return result;
        }

        public string ServerDocument_OnGetItemGuid(object sender)
        {
            return Template.GetItemGUID();
        }

        public string ServerDocument_OnGetRevisionGuid(object sender)
        {
            return Template.GetRevisionGUID();
        }

        /// <summary>
        /// Only cmpt and cmplib, given without a leading dot, are passed to the view. Any other
        /// extension is ignored without a message.
        /// </summary>
        public void ServerDocument_OnImport(object sender, string extension)
        {
            if (extension.Equals("cmpt", StringComparison.InvariantCultureIgnoreCase) ||
                extension.Equals("cmplib", StringComparison.InvariantCultureIgnoreCase))
            {
                View.Import(extension);
            }
        }

        public void ServerDocument_OnExport(object sender, EventArgs e)
        {
            View.Export();
        }

        /// <summary>
        /// An ordinary load, not an import, so it also moves the .Info lookup path to the loaded
        /// file.
        /// </summary>
        private void ServerDocument_OnFileLoad(object sender, ServerDocumentEventArgs e)
        {
            e.IsValid = Load(e.FileName);
        }

        /// <summary>
        /// An empty file name marks the save invalid and then throws. Otherwise IsValid mirrors
        /// SaveToFile's result.
        /// </summary>
        private void ServerDocument_OnFileSave(object sender, ServerDocumentEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(e.FileName))
            {
                e.IsValid = false;
                throw new ArgumentException("ServerDocument_OnFileSave: FileName is empty");
            }
            if (!SaveToFile(e.FileName))
            {
                e.IsValid = false;
            }
            else
            {
                e.IsValid = true;
            }
        }

        /// <summary>
        /// SaveToFile reports its failures here, so save errors appear in an information dialog
        /// rather than an error dialog.
        /// </summary>
        public void ShowMessage(string message)
        {
            DialogHelper.ShowInfo(message);
        }
    }
}
