using CMPTEditor.Entities;
using DXP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace CMPTEditor.Source_Code.Entities
{
    /// <summary>
    /// The template editor view as MainPresenter drives it. The selected lifecycle and revision
    /// naming are set with a GUID string and read back as the selected LifeCycleDefinitionItem or
    /// RevisionNamingItem, or null.
    /// </summary>
    public interface IView
    {
        event EventHandler OnSaveShortcut;
        event EventHandler OnModified;
        event FileSystemEventHandler OnImport;
        event FileSystemEventHandler OnExport;

        BindingList<ParameterWrapper> Parameters { get; set; }
        DictionariesManager DictionariesManager { get; set; }
        IEDMS_Vault CurrentVault { get; set; }
        string SelectedVault { get; set; }
        bool AllowOverrideVaults { get; set; }
        object SelectedLifeCycleDefinition { get; set; }
        bool AllowOverrideLifecycle { get; set; }
        object SelectedRevisionNaming { get; set; }
        bool AllowOverrideRevisionNaming { get; set; }
        string SelectedComponentNaming { get; set; }
        bool AllowOverrideComponentNaming { get; set; }
        string SelectedDefaultFolder { get; set; }
        bool AllowOverrideDefaultFolder { get; set; }

        void LoadLifeCycleDefinitions(Dictionary<string, string> lifeCycleDefinitions);
        void LoadRevisionNaming(Dictionary<string, string> revisionNamings);

        /// <summary>
        /// Commits a pending grid edit into Parameters.
        /// </summary>
        void ForceSave();

        /// <summary>
        /// Asks for a *.extension file and raises OnImport with it.
        /// </summary>
        void Import(string extension);

        /// <summary>
        /// Asks where to save a *.cmpt file and raises OnExport with it.
        /// </summary>
        void Export();
    }
}
