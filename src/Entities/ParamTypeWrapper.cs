/*
 * Wraps a parameter type for display. The ParamType constructor takes DisplayName from the enum's
 * description. The other constructor sets a name and an action, and PerformCustomAction runs that
 * action with the wrapper itself. Subclasses override DisplayName and IsDictionary.
 */
using CMPTEditor.Source_Code;
using CMPTEditor.Source_Code.Entities;
using DXP;
using System;

namespace CMPTEditor.Entities
{
    public class ParamTypeWrapper
    {
        private readonly string displayName = null;
        public ParamType Type { get; protected set; }
        public string DefinitionType { get; protected set; }
        public string DefinitionGUID { get; protected set; }

        public virtual string DisplayName => displayName;
        public Action<ParamTypeWrapper> CustomAction { get; }

        public void PerformCustomAction()
        {
            // Only the name-and-action constructor sets CustomAction. A wrapper built from a
            // ParamType has it null, so the call throws.
            CustomAction(this);
        }

        public virtual bool IsDictionary => false;

        public ParamTypeWrapper(ParamType type)
        {
            Type = type;
            displayName = EnumHelper.GetDescriptionFromEnumValue(type);
        }

        /// <summary>
        /// Type, DefinitionType and DefinitionGUID keep their defaults here.
        /// </summary>
        public ParamTypeWrapper(string displayName, Action<ParamTypeWrapper> customAction)
        {
            this.displayName = displayName;
            this.CustomAction = customAction;
        }
    }
}
