/*
 * Event data naming a vault by its GUID string and its HRID string.
 */
using System;

namespace CMPTEditor.CustomEventArgs
{
    public class VaultSelectedEventArgs : EventArgs
    {
        public string VaultGuid { get; set; }
        public string VaultHRID { get; set; }
    }
}
