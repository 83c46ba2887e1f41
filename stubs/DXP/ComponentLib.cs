// Stand-in of the host suite's component-library server: component templates saved and loaded as
// plain XML files of the stand-in's own form (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace ComponentLib
{
    public static class GlobalVars
    {
        public static IComponentLibraryManager CmplibManager;
    }

    public interface IComponentLibraryManager
    {
    }

    public class ComponentLibraryManager : IComponentLibraryManager
    {
    }

    public static class IComponentLibraryManagerHelper
    {
        public static IComponentTemplate CreateTemplate(IComponentLibraryManager manager) => new ComponentTemplate();
        public static IComponentTemplateParameter CreateTemplateParameter(IComponentLibraryManager manager) => new TemplateItem();
        public static IComponentTemplateModelLink CreateTemplateModelLink(IComponentLibraryManager manager) => new TemplateItem();
        public static IComponentTemplateComponentType CreateTemplateComponentType(IComponentLibraryManager manager) => new TemplateItem();
    }

    /// <summary>
    /// The attributes of one XML element; a missing value reads as empty.
    /// </summary>
    internal class TemplateNode
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        protected string Get(string name) => values.TryGetValue(name, out var value) ? value : string.Empty;
        protected void Set(string name, string value) => values[name] = value ?? string.Empty;
        protected bool GetFlag(string name) => bool.TryParse(Get(name), out var value) && value;
        protected void SetFlag(string name, bool value) => Set(name, value.ToString());

        internal XElement ToXml(string elementName, params object[] content) =>
            new XElement(elementName, values.Select(v => new XAttribute(v.Key, v.Value)), content);

        internal TemplateNode FromXml(XElement element)
        {
            values.Clear();
            foreach (var attribute in element?.Attributes() ?? Enumerable.Empty<XAttribute>())
            {
                values[attribute.Name.LocalName] = attribute.Value;
            }
            return this;
        }
    }

    public interface IComponentTemplate
    {
        string GetVaultGUID();
        void SetVaultGUID(string guid);
        string GetItemGUID();
        void SetItemGUID(string guid);
        string GetRevisionGUID();
        void SetRevisionGUID(string guid);
        void SetVersion(string version);
        bool SaveComponentTemplateToFile(string fileName);
        bool LoadComponentTemplateFromFile(string fileName);
        bool LoadComponentTemplateFromCmpLibFile(string fileName);
        bool LoadComponentTemplateFromRevisionGUID(string vaultGUID, string revisionGUID);
    }

    /// <summary>
    /// Root element ComponentTemplate with the GUIDs and version as attributes, one element per
    /// settings section, then the Parameters, ModelLinks and ComponentTypes lists.
    /// </summary>
    internal class ComponentTemplate : TemplateNode, IComponentTemplate
    {
        private static readonly string[] SectionNames = { "TargetVault", "LifecycleDefinition", "ItemNamingTemplate", "RevisionNamingScheme", "DefaultFolder" };

        internal readonly Dictionary<string, TemplateSection> Sections = SectionNames.ToDictionary(n => n, n => new TemplateSection());
        internal readonly ParameterList Parameters = new ParameterList();
        internal readonly ModelLinkList ModelLinks = new ModelLinkList();
        internal readonly ComponentTypeList ComponentTypes = new ComponentTypeList();

        public string GetVaultGUID() => Get("VaultGUID");
        public void SetVaultGUID(string guid) => Set("VaultGUID", guid);
        public string GetItemGUID() => Get("ItemGUID");
        public void SetItemGUID(string guid) => Set("ItemGUID", guid);
        public string GetRevisionGUID() => Get("RevisionGUID");
        public void SetRevisionGUID(string guid) => Set("RevisionGUID", guid);
        public void SetVersion(string version) => Set("Version", version);

        public bool SaveComponentTemplateToFile(string fileName)
        {
            ToXml("ComponentTemplate",
                Sections.Select(s => s.Value.ToXml(s.Key)),
                new XElement("Parameters", Parameters.Items.Select(i => ((TemplateItem)i).ToXml("Parameter"))),
                new XElement("ModelLinks", ModelLinks.Items.Select(i => ((TemplateItem)i).ToXml("ModelLink"))),
                new XElement("ComponentTypes", ComponentTypes.Items.Select(i => ((TemplateItem)i).ToXml("ComponentType")))).Save(fileName);
            return true;
        }

        public bool LoadComponentTemplateFromFile(string fileName) =>
            Load(fileName, document => document.Root.Name == "ComponentTemplate" ? document.Root : null);

        /// <summary>
        /// Takes the first ComponentTemplate element inside any XML file.
        /// </summary>
        public bool LoadComponentTemplateFromCmpLibFile(string fileName) =>
            Load(fileName, document => document.Descendants("ComponentTemplate").FirstOrDefault());

        /// <summary>
        /// The stand-in's vaults hold no released revisions to load from.
        /// </summary>
        public bool LoadComponentTemplateFromRevisionGUID(string vaultGUID, string revisionGUID) => false;

        /// <summary>
        /// A missing file, a file that is not XML or one without a template gives false and leaves
        /// the template as it was.
        /// </summary>
        private bool Load(string fileName, Func<XDocument, XElement> findTemplate)
        {
            XElement element;
            try
            {
                element = findTemplate(XDocument.Load(fileName));
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is UnauthorizedAccessException)
            {
                return false;
            }
            if (element == null) return false;

            FromXml(element);
            foreach (var section in Sections)
            {
                section.Value.FromXml(element.Element(section.Key));
            }
            Parameters.Load(element.Element("Parameters"));
            ModelLinks.Load(element.Element("ModelLinks"));
            ComponentTypes.Load(element.Element("ComponentTypes"));
            return true;
        }
    }

    public interface IComponentTemplateSection
    {
        bool GetAllowOverride();
        void SetAllowOverride(bool allowOverride);
    }

    public interface IComponentTemplateVault : IComponentTemplateSection
    {
        void SetVaultGUID(string guid);
    }

    public interface IComponentTemplateLifecyleDefinition : IComponentTemplateSection
    {
        string GetLifecycleDefinitionGUID();
        void SetLifecycleDefinitionGUID(string guid);
    }

    public interface IComponentTemplateItemNamingTemplate : IComponentTemplateSection
    {
        string GetItemNamingTemplate();
        void SetItemNamingTemplate(string template);
    }

    public interface IComponentTemplateRevisionNamingScheme : IComponentTemplateSection
    {
        string GetRevisionNamingSchemeGUID();
        void SetRevisionNamingSchemeGUID(string guid);
    }

    public interface IComponentTemplateDefaultFolder : IComponentTemplateSection
    {
        string GetDefaultFolderGUID();
        void SetDefaultFolderGUID(string guid);
    }

    /// <summary>
    /// One settings section: its value and whether a component may override it.
    /// </summary>
    internal class TemplateSection : TemplateNode, IComponentTemplateVault, IComponentTemplateLifecyleDefinition, IComponentTemplateItemNamingTemplate, IComponentTemplateRevisionNamingScheme, IComponentTemplateDefaultFolder
    {
        public bool GetAllowOverride() => GetFlag("AllowOverride");
        public void SetAllowOverride(bool allowOverride) => SetFlag("AllowOverride", allowOverride);
        public void SetVaultGUID(string guid) => Set("VaultGUID", guid);
        public string GetLifecycleDefinitionGUID() => Get("GUID");
        public void SetLifecycleDefinitionGUID(string guid) => Set("GUID", guid);
        public string GetItemNamingTemplate() => Get("Template");
        public void SetItemNamingTemplate(string template) => Set("Template", template);
        public string GetRevisionNamingSchemeGUID() => Get("GUID");
        public void SetRevisionNamingSchemeGUID(string guid) => Set("GUID", guid);
        public string GetDefaultFolderGUID() => Get("GUID");
        public void SetDefaultFolderGUID(string guid) => Set("GUID", guid);
    }

    public static class IComponentTemplateHelper
    {
        public static IComponentTemplateVault GetTargetVault(IComponentTemplate template) => ((ComponentTemplate)template).Sections["TargetVault"];
        public static IComponentTemplateLifecyleDefinition GetLifecycleDefinition(IComponentTemplate template) => ((ComponentTemplate)template).Sections["LifecycleDefinition"];
        public static IComponentTemplateItemNamingTemplate GetItemNamingTemplate(IComponentTemplate template) => ((ComponentTemplate)template).Sections["ItemNamingTemplate"];
        public static IComponentTemplateRevisionNamingScheme GetRevisionNamingScheme(IComponentTemplate template) => ((ComponentTemplate)template).Sections["RevisionNamingScheme"];
        public static IComponentTemplateDefaultFolder GetDefaultFolder(IComponentTemplate template) => ((ComponentTemplate)template).Sections["DefaultFolder"];
        public static IComponentTemplateParameterList GetParameters(IComponentTemplate template) => ((ComponentTemplate)template).Parameters;
        public static IComponentTemplateModelLinkList GetModelLinks(IComponentTemplate template) => ((ComponentTemplate)template).ModelLinks;
        public static IComponentTemplateComponentTypeList GetComponentTypes(IComponentTemplate template) => ((ComponentTemplate)template).ComponentTypes;
    }

    public interface IComponentTemplateItem
    {
        string GetName();
        void SetName(string name);
        void SetDataType(string dataType);
        string GetDescription();
        void SetDescription(string description);
        bool GetIsReadOnly();
        void SetIsReadOnly(bool isReadOnly);
        bool GetIsHidden();
        void SetIsHidden(bool isHidden);
        bool GetIsRequired();
        void SetIsRequired(bool isRequired);
    }

    public interface IComponentTemplateParameter : IComponentTemplateItem
    {
        string GetParamType();
        void SetParamType(string paramTypeGUID);
        string GetDefinitionType();
        void SetDefinitionType(string definitionType);
        string GetDefinitionGUID();
        void SetDefinitionGUID(string definitionGUID);
    }

    public interface IComponentTemplateModelLink : IComponentTemplateItem
    {
        string GetDataType();
        string GetDefaultValue();
        void SetDefaultValue(string value);
    }

    public interface IComponentTemplateComponentType : IComponentTemplateItem
    {
        string GetDefaultValue();
        void SetDefaultValue(string value);
    }

    public interface IComponentTemplateValue
    {
        string GetAsString();
        void SetAsString(string value);
    }

    /// <summary>
    /// A parameter, model link or component type; a parameter's default value is its own
    /// DefaultValue attribute.
    /// </summary>
    internal class TemplateItem : TemplateNode, IComponentTemplateParameter, IComponentTemplateModelLink, IComponentTemplateComponentType, IComponentTemplateValue
    {
        public string GetName() => Get("Name");
        public void SetName(string name) => Set("Name", name);
        public string GetDataType() => Get("DataType");
        public void SetDataType(string dataType) => Set("DataType", dataType);
        public string GetDescription() => Get("Description");
        public void SetDescription(string description) => Set("Description", description);
        public bool GetIsReadOnly() => GetFlag("IsReadOnly");
        public void SetIsReadOnly(bool isReadOnly) => SetFlag("IsReadOnly", isReadOnly);
        public bool GetIsHidden() => GetFlag("IsHidden");
        public void SetIsHidden(bool isHidden) => SetFlag("IsHidden", isHidden);
        public bool GetIsRequired() => GetFlag("IsRequired");
        public void SetIsRequired(bool isRequired) => SetFlag("IsRequired", isRequired);
        public string GetParamType() => Get("ParamType");
        public void SetParamType(string paramTypeGUID) => Set("ParamType", paramTypeGUID);
        public string GetDefinitionType() => Get("DefinitionType");
        public void SetDefinitionType(string definitionType) => Set("DefinitionType", definitionType);
        public string GetDefinitionGUID() => Get("DefinitionGUID");
        public void SetDefinitionGUID(string definitionGUID) => Set("DefinitionGUID", definitionGUID);
        public string GetDefaultValue() => Get("DefaultValue");
        public void SetDefaultValue(string value) => Set("DefaultValue", value);
        public string GetAsString() => Get("DefaultValue");
        public void SetAsString(string value) => Set("DefaultValue", value);
    }

    public static class IComponentTemplateParameterHelper
    {
        public static IComponentTemplateValue GetDefaultValue(IComponentTemplateParameter parameter) => (TemplateItem)parameter;
    }

    public interface IComponentTemplateList<T>
    {
        void Clear();
        void Add(T item);
        int GetCount();
        T Get(int index);
    }

    public interface IComponentTemplateParameterList : IComponentTemplateList<IComponentTemplateParameter>
    {
    }

    public interface IComponentTemplateModelLinkList : IComponentTemplateList<IComponentTemplateModelLink>
    {
    }

    public interface IComponentTemplateComponentTypeList : IComponentTemplateList<IComponentTemplateComponentType>
    {
    }

    internal class TemplateList<T> : IComponentTemplateList<T>
    {
        internal readonly List<T> Items = new List<T>();

        public void Clear() => Items.Clear();
        public void Add(T item) => Items.Add(item);
        public int GetCount() => Items.Count;
        public T Get(int index) => Items[index];

        internal void Load(XElement element)
        {
            Items.Clear();
            Items.AddRange((element?.Elements() ?? Enumerable.Empty<XElement>()).Select(e => (T)(object)new TemplateItem().FromXml(e)));
        }
    }

    internal class ParameterList : TemplateList<IComponentTemplateParameter>, IComponentTemplateParameterList
    {
    }

    internal class ModelLinkList : TemplateList<IComponentTemplateModelLink>, IComponentTemplateModelLinkList
    {
    }

    internal class ComponentTypeList : TemplateList<IComponentTemplateComponentType>, IComponentTemplateComponentTypeList
    {
    }

    public static class IComponentTemplateParameterListHelper
    {
        public static IComponentTemplateParameter Get(IComponentTemplateParameterList list, int index) => list.Get(index);
    }

    public static class IComponentTemplateModelLinkListHelper
    {
        public static IComponentTemplateModelLink Get(IComponentTemplateModelLinkList list, int index) => list.Get(index);
    }

    public static class IComponentTemplateComponentTypeListHelper
    {
        public static IComponentTemplateComponentType Get(IComponentTemplateComponentTypeList list, int index) => list.Get(index);
    }
}
