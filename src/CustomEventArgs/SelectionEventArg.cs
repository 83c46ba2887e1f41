/*
 * Event data carrying one selected string key/value pair.
 */
using System;
using System.Collections.Generic;

namespace CMPTEditor.CustomEventArgs
{
    public class SelectionEventArg : EventArgs
    {
        public KeyValuePair<string, string> SelectedItem { get; set; }
    }
}
