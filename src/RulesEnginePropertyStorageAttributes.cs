/*
 * Concrete storage attributes, each binding a property to one kind of workspace data keyed by
 * Name, or by the property's own name when Name is null. The kinds are text strings, the
 * character's first element of a type, the chosen element of a choice type, and per-level strings.
 * Reads turn engine data into a value comparable with the property; writes push the new value back
 * as text or as a choice.
 */
using D20RulesEngine;
using System;
using System.Windows.Controls;
using RulesEngineCommon;

using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public unsafe class TextStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public String Name { get; set; }

        protected override object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            // ChangeType converts the stored text to the property's declared type, e.g. "3"
            // becomes 3 for an int property; text that can't convert throws.
            return Convert.ChangeType(owner.Builder.Workspace.GetTextString(Name ?? DeclaringProperty.Name), DeclaringProperty.PropertyType);
        }

        protected override void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
            owner.Builder.Workspace.SetTextString(Name ?? DeclaringProperty.Name, Convert.ToString(newValue));
        }
    }

    public unsafe class TypeStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public String Name { get; set; }

        protected override object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            // Takes the first element of the named type found on the character; the result is that
            // element's name, or null when the character has none.
            RulesElement* typeElement = owner.Builder.Workspace.CharToRulesElement(owner.Builder.Workspace.IterateCharElements(null, owner.Builder.Workspace.TypeByName(Name ?? DeclaringProperty.Name)));

            if (typeElement == null)
                return null;

            return owner.Builder.Workspace.RulesElementName(typeElement);
        }

        /// <summary>
        /// Writes do nothing here, so a difference only leads InvalidateProperty to dirty or update
        /// the builder.
        /// </summary>
        protected override void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
        }
    }

    public unsafe class ChoiceStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public String Name { get; set; }

        protected override object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            RulesElement* chosenElement = owner.Builder.Workspace.GetChosenElement(owner.Builder.Workspace.TypeByName(Name ?? DeclaringProperty.Name));
            if (chosenElement == null)
                return null;

            return owner.Builder.Workspace.RulesElementName(chosenElement);
        }

        protected override void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
            D20Type* choiceType = owner.Builder.Workspace.TypeByName(Name ?? DeclaringProperty.Name);
            M_D20Choice optionList;
            // Only the first choice of that type on the character is considered; without one the
            // write does nothing.
            if ((optionList = owner.Builder.Workspace.IterateCharChoices(null, choiceType)) != null)
            {
                RulesElement* oldElement = optionList.ChosenElement();
                String oldName = null;
                if (oldElement != null)
                    oldName = owner.Builder.Workspace.RulesElementName(oldElement);

                RulesElement* newElement = null;
                // Compares each option's name with the new value, ignoring case; the loop doesn't
                // stop, so the last match wins.
                for (uint i = 0; i < optionList.choice_count; i++)
                {
                    RulesElement* element = optionList.ChoiceElement(i);
                    if (string.Equals(owner.Builder.Workspace.RulesElementName(element), Convert.ToString(newValue), StringComparison.InvariantCultureIgnoreCase))
                        newElement = element;
                }

                // A matching option is chosen directly; a null or empty value is passed on as
                // index -1; any other text becomes a custom choice.
                if (newElement != null)
                {
                    optionList.Choose(owner.Builder.Workspace, newElement);
                }
                else if (string.IsNullOrEmpty(Convert.ToString(newValue)))
                {
                    optionList.Choose(owner.Builder.Workspace, -1);
                }
                else
                {
                    optionList.ChooseCustom(owner.Builder.Workspace, Convert.ToString(newValue), null);
                }
            }
        }
    }

    public unsafe class PerLevelStringPropertyStorageAttribute : RulesEnginePropertyStorageAttribute
    {
        public String Name { get; set; }

        protected override object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue)
        {
            String tempStr = owner.Builder.Workspace.GetPerLevelString(Name ?? DeclaringProperty.Name, null);
            // Text is parsed into a D20Currency only when the property currently holds one, so
            // InvalidateProperty compares like types; otherwise the raw string is returned.
            if (propertyValue != null && propertyValue is D20Currency)
            {
                D20Currency tempCurr = new D20Currency();
                tempCurr.FromString(tempStr);
                return tempCurr;
            }
            return tempStr;
        }

        protected override void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue)
        {
            owner.Builder.Workspace.SetPerLevelString(Name ?? DeclaringProperty.Name, null, Convert.ToString(newValue));
        }
    }
}
