/*
 * A parameter type backed by a dictionary. It reports itself as Text and records the dictionary
 * definition type and GUID. The dictionary object is fetched lazily through the supplied manager
 * factory and cached, unless the second constructor hands it over directly. Its items are read
 * once into a cached list that begins with an empty entry.
 */
using CMPTEditor.Source_Code;
using CMPTEditor.Source_Code.Entities;
using DXP;
using System;
using System.Collections.Generic;

namespace CMPTEditor.Entities
{
    public class ParamTypeDictionaryWrapper : ParamTypeWrapper
    {
        public const string DictionaryEmptyValue = "<None>";
        private readonly Func<DictionariesManager> getDictionariesManager;

        public override bool IsDictionary => true;
        
        private IEDMS_DictionaryWrapper dictionary = null;

        public override string DisplayName => Dictionary?.GetName() ?? "Unknown Dictionary";

        private readonly List<string> dictionaryItems = new List<string>();
        public List<string> DictionaryItems => GetDictionaryItems();

        public bool CanEdit => Dictionary != null;

        /// <summary>
        /// The factory is invoked on first access. A null result is not cached, so each later
        /// access asks again until a dictionary is found.
        /// </summary>
        private IEDMS_DictionaryWrapper Dictionary => dictionary ?? (dictionary = getDictionariesManager()?.GetDictionary(DefinitionGUID));

        public ParamTypeDictionaryWrapper(string definitionGUID, Func<DictionariesManager> getDictionariesManager) : base(ParamType.Text)
        {
            this.getDictionariesManager = getDictionariesManager;
            DefinitionType = DictionariesManager.DefinitionTypeDictionary;
            DefinitionGUID = definitionGUID;
        }

        /// <summary>
        /// The GUID comes from the dictionary itself and the dictionary is cached at once, so the
        /// null factory is never invoked.
        /// </summary>
        public ParamTypeDictionaryWrapper(IEDMS_DictionaryWrapper dictionary) : this(dictionary.GetGUID(), null)
        {
            this.dictionary = dictionary;
        }

        private List<string> GetDictionaryItems()
        {
            // Fills only once. The leading empty string keeps Count above zero afterwards, so a
            // dictionary with no items is not reread. Items "A" and "B" give ["", "A", "B"].
            if (dictionaryItems.Count == 0 && Dictionary != null)
            {
                dictionaryItems.Add(string.Empty);

                var dictionaryValues = IEDMS_DictionaryWrapperHelper.GetItems(Dictionary);

                // A null item list counts as zero items, leaving only the empty entry.
                int count = dictionaryValues?.GetCount() ?? 0;
                for (int i = 0; i < count; i++)
                {
                    dictionaryItems.Add(dictionaryValues.GetItem(i));
                }
            }

            // Returns the same list instance on every call, so a caller that changes it changes
            // the cache.
            return dictionaryItems;
        }
    }
}
