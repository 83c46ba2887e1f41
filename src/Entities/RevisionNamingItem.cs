/*
 * Holds a GUID and an HRID; ToString returns the HRID, so any display through ToString shows it.
 */
using System;

namespace CMPTEditor.Entities
{
    public class RevisionNamingItem
    {
        public string Guid { get; set; }
        public string Hrid { get; set; }
        public override string ToString() => Hrid;
    }
}
