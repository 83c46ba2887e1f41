/*
 * Gates a server-side dictionaries wrapper on whether the current enterprise vault matches the
 * stored GUID and both supports and allows the dictionaries feature, then forwards dictionary
 * lookup, listing, management and value validation to it. Every read of the private wrapper
 * property reruns the vault checks and refetches the wrapper into a field. The public support
 * check accepts that stored field as proof. When the checks fail, the forwarded calls return null
 * or do nothing, and validation accepts any value.
 */
using System;
using System.Collections.Generic;
using CMPTEditor.Utilities;
using CMPTEditor.Source_Code.Entities;
using DXP;



namespace CMPTEditor.Source_Code
{
    public class DictionariesManager
    {
        #region Primitives and Constants

            
        public const string DefinitionTypeDictionary = "Dictionary";

        #endregion


        #region Private Fields
            /// <summary>
            /// Null or empty means any enterprise vault is accepted; otherwise the vault's GUID
            /// must match.
            /// </summary>
            private readonly string vaultGUID;
            private DXP.IEDMS_DictionariesManagerWrapper edmsManager;
        #endregion

 
        #region Constructors

            public DictionariesManager(string vaultGUID)
            {
                this.vaultGUID = vaultGUID;
            }

        #endregion



        #region Private Properties
            private DXP.IEDMS_DictionariesManagerWrapper EdmsManager
            {
                get
                {
                    // The wrapper is refetched on every access while the vault passes the checks;
                    // if they fail, it is dropped and null is returned.
                    edmsManager = IsDictionariesSupportedAndAllowed_Internal() ? DXP.Utils.GetDXPServerManager()?.GetDictionariesManagerWrapper() : null;

                    return edmsManager;
                }
            }
        #endregion



        #region Private Methods

            private IEDMS_Vault GetRequiredVault()
            {
                IEDMS_Vault currVault = DXP.Utils.GetDXPServerManager()?.GetEnterpriseVault();

                if (currVault == null)
                    return null;

                // The comparison ignores case, so a stored "abc" matches a vault GUID "ABC"; any
                // other mismatch yields null as if no vault existed.
                if (!string.IsNullOrEmpty(vaultGUID) && !string.Equals(vaultGUID, currVault.GetVaultGUID(), StringComparison.OrdinalIgnoreCase))
                    return null;

                return currVault;
            }


            private bool IsDictionariesSupportedAndAllowed_Internal()
            {
                var currVault = GetRequiredVault();

                if (currVault == null)
                    return false;

                return currVault.IsFeatureSupported("DictionariesSupport") &&
                       DXP.Utils.IsSuffixedFeatureAllowed(currVault, "Altium_AFS_Dictionaries");
            }
        #endregion



        #region Public Properties



            public bool IsDictionariesSupportedAndAllowed
            {
                get
                {
                    // A wrapper stored by an earlier EdmsManager read answers true without
                    // rerunning the vault checks. The field is cleared only when EdmsManager is
                    // read again and fails.
                    return edmsManager != null || IsDictionariesSupportedAndAllowed_Internal();
                }
            }

            public bool CanManageDictionaries
            {
                get
                {
                    if (GetRequiredVault() == null)
                        return false;

                    // Both a missing wrapper and a null result from the server manager give false.
                    return EdmsManager?.HasManagementPermissions() ?? false;
                }
            }

        #endregion



        #region Public Methods

            public void ManageDictionaries()
            {
                EdmsManager?.OpenManagementPage();
            }



            public bool IsDictionary(string paramTypeGUID, string definitionType, string definitionGUID)
            {
                return IsDictionary(DataHelper.ParameterTypeGUIDToParamType(paramTypeGUID), definitionType, definitionGUID);
            }

            /// <summary>
            /// All three conditions must hold, and the type match ignores case. For example,
            /// TYPE_STRING with "dictionary" and an empty GUID gives false because the GUID is
            /// empty.
            /// </summary>
            public static bool IsDictionary(ParamType paramType, string definitionType, string definitionGUID)
            {
                return paramType == ParamType.TYPE_STRING &&
                       !string.IsNullOrEmpty(definitionGUID) &&
                       string.Equals(definitionType, DefinitionTypeDictionary, StringComparison.OrdinalIgnoreCase);
            }


            public IEDMS_DictionaryWrapper GetDictionary(string dictionaryGUID)
            {
                return EdmsManager?.GetDictionary(dictionaryGUID);
            }

            public IEDMS_DictionaryListWrapper GetDictionaryList()
            {
                return EdmsManager?.GetDictionaryList();
            }

            public bool ValidateValue(string definitionGUID, string value)
            {
                // Read once into a local because each EdmsManager read reruns the checks, so a
                // second read could return null between the test and the call.
                var manager = EdmsManager;

                // return true by default when dictionaries are not supported
                return (manager == null) || manager.ValidateValue(definitionGUID, value);
            }
        #endregion
    }
}
