// Stand-in of the host suite's vault server: the installed vaults, with their lifecycle
// definitions and revision naming schemes, are read from an XML file (see README), and the
// licence check for suffixed features always refuses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DXP
{
    public static partial class Utils
    {
        /// <summary>
        /// The vaults file; vaults.xml beside the program unless set.
        /// </summary>
        public static string VaultsFile { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vaults.xml");

        public static IEDMS_VaultManager GetVaultManager() => new VaultManager(VaultsFile);

        public static DXPServerManager GetDXPServerManager() => new DXPServerManager();

        /// <summary>
        /// The licence server of the stand-in grants no feature.
        /// </summary>
        public static bool IsSuffixedFeatureAllowed(IEDMS_Vault vault, string feature) => false;
    }

    public class DXPServerManager
    {
        /// <summary>
        /// The first vault of the vaults file, or null.
        /// </summary>
        public IEDMS_Vault GetEnterpriseVault()
        {
            var manager = Utils.GetVaultManager();
            return manager.GetInstalledVaultCount() > 0 ? IEDMS_VaultManagerHelper.GetInstalledVault(manager, 0) : null;
        }

        /// <summary>
        /// Dictionaries are a licensed feature that the stand-in never grants, so there is no
        /// dictionaries service behind it.
        /// </summary>
        public IEDMS_DictionariesManagerWrapper GetDictionariesManagerWrapper() => null;
    }

    public interface IEDMS_VaultManager
    {
        int GetInstalledVaultCount();
    }

    internal class VaultManager : IEDMS_VaultManager
    {
        internal readonly List<IEDMS_Vault> Vaults;

        /// <summary>
        /// A missing file means no vault is installed.
        /// </summary>
        internal VaultManager(string fileName)
        {
            Vaults = File.Exists(fileName)
                ? XDocument.Load(fileName).Root.Elements("Vault").Select(e => (IEDMS_Vault)new Vault(e)).ToList()
                : new List<IEDMS_Vault>();
        }

        public int GetInstalledVaultCount() => Vaults.Count;
    }

    public static class IEDMS_VaultManagerHelper
    {
        public static IEDMS_Vault GetInstalledVault(IEDMS_VaultManager manager, int index) => ((VaultManager)manager).Vaults[index];
    }

    public interface IEDMS_Vault
    {
        string GetVaultGUID();
        string GetHRID();
        bool IsFeatureSupported(string feature);
    }

    internal class Vault : IEDMS_Vault
    {
        internal readonly XElement Element;

        internal Vault(XElement element)
        {
            Element = element;
        }

        public string GetVaultGUID() => (string)Element.Attribute("GUID");
        public string GetHRID() => (string)Element.Attribute("HRID");

        /// <summary>
        /// Features are listed in the Features attribute, separated by commas or spaces.
        /// </summary>
        public bool IsFeatureSupported(string feature) =>
            ((string)Element.Attribute("Features") ?? string.Empty).Split(',', ' ').Contains(feature);
    }

    public enum TEDMS_VaultFlag
    {
        None,
        FetchAllLifeCycles
    }

    /// <summary>
    /// The stand-in's vault answers every request in full, whatever the flags.
    /// </summary>
    public struct TEDMS_VaultFlagSet
    {
        public TEDMS_VaultFlagSet(TEDMS_VaultFlag first, TEDMS_VaultFlag second)
        {
        }
    }

    /// <summary>
    /// The vault's requests are answered at once, so the context carries nothing.
    /// </summary>
    public static class IEDMS_VaultHelper
    {
        public static object CreateAsyncContext(IEDMS_Vault vault) => new object();

        public static EDM_AsyncResult GetAllLifeCycleDefinitions(IEDMS_Vault vault, TEDMS_VaultFlagSet flags, object filter, object asyncContext) =>
            new EDM_AsyncResult((Vault)vault, "LifeCycleDefinition");

        public static EDM_AsyncResult GetAllRevisionNamingSchemes(IEDMS_Vault vault, TEDMS_VaultFlagSet flags, object filter, object asyncContext) =>
            new EDM_AsyncResult((Vault)vault, "RevisionNamingScheme");
    }

    /// <summary>
    /// The definitions of one kind that a vault holds.
    /// </summary>
    public class EDM_AsyncResult
    {
        internal EDM_AsyncResult(Vault vault, string elementName)
        {
            Items = new InterfaceList(vault.Element.Elements(elementName).Select(e => (object)new VaultDefinition(e)).ToList());
        }

        internal IInterfaceList Items { get; }

        public bool GetSuccess() => Items != null;
    }

    public static class IEDM_AsyncResultHelper
    {
        public static EDM_AsyncResult GetOutput(EDM_AsyncResult result) => result;
    }

    public static class IULB_LifeCycleDefinitionsResultHelper
    {
        public static IInterfaceList GetLifeCycleDefinitions(EDM_AsyncResult result) => result.Items;
    }

    public static class IULB_RevisionNamingSchemesResultHelper
    {
        public static IInterfaceList GetRevisionNamingSchemes(EDM_AsyncResult result) => result.Items;
    }

    public interface IInterfaceList
    {
        int GetCount();
        object Get(int index);
    }

    internal class InterfaceList : IInterfaceList
    {
        private readonly List<object> items;

        internal InterfaceList(List<object> items)
        {
            this.items = items;
        }

        public int GetCount() => items.Count;
        public object Get(int index) => items[index];
    }

    public interface IULB_LifeCycleDefinition
    {
        string GetGUID();
        string GetHRID();
        bool GetControlPerContentType();
    }

    public interface IULB_RevisionNamingScheme
    {
        string GetGUID();
        string GetHRID();
        bool GetControlPerContentType();
    }

    /// <summary>
    /// A lifecycle definition or revision naming scheme; with ControlPerContentType it applies
    /// only to the content types listed under it.
    /// </summary>
    internal class VaultDefinition : IULB_LifeCycleDefinition, IULB_RevisionNamingScheme
    {
        private readonly XElement element;

        internal VaultDefinition(XElement element)
        {
            this.element = element;
        }

        public string GetGUID() => (string)element.Attribute("GUID");
        public string GetHRID() => (string)element.Attribute("HRID");
        public bool GetControlPerContentType() => (bool?)element.Attribute("ControlPerContentType") ?? false;

        internal XElement FindContentTypeLink(string contentTypeGUID) =>
            element.Elements("ContentType").FirstOrDefault(e => string.Equals((string)e.Attribute("GUID"), contentTypeGUID, StringComparison.OrdinalIgnoreCase));
    }

    public static class IULB_LifeCycleDefinitionHelper
    {
        public static object FindContentTypeLink(IULB_LifeCycleDefinition definition, string contentTypeGUID) =>
            ((VaultDefinition)definition).FindContentTypeLink(contentTypeGUID);
    }

    public static class IULB_RevisionNamingSchemeHelper
    {
        public static object FindContentTypeLink(IULB_RevisionNamingScheme scheme, string contentTypeGUID) =>
            ((VaultDefinition)scheme).FindContentTypeLink(contentTypeGUID);
    }

    /// <summary>
    /// The vault's dictionaries service, behind the licence check that the stand-in refuses.
    /// </summary>
    public interface IEDMS_DictionariesManagerWrapper
    {
        bool HasManagementPermissions();
        void OpenManagementPage();
        IEDMS_DictionaryWrapper GetDictionary(string dictionaryGUID);
        IEDMS_DictionaryListWrapper GetDictionaryList();
        bool ValidateValue(string definitionGUID, string value);
    }

    public interface IEDMS_DictionaryWrapper
    {
        string GetGUID();
        string GetName();
        IEDMS_DictionaryItemsWrapper GetItems();
    }

    public interface IEDMS_DictionaryItemsWrapper
    {
        int GetCount();
        string GetItem(int index);
    }

    public interface IEDMS_DictionaryListWrapper
    {
        int GetCount();
        IEDMS_DictionaryWrapper GetItem(int index);
    }

    public static class IEDMS_DictionaryWrapperHelper
    {
        public static IEDMS_DictionaryItemsWrapper GetItems(IEDMS_DictionaryWrapper dictionary) => dictionary.GetItems();
    }
}
