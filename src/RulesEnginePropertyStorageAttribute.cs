/*
 * Base for attributes that mirror a wrapper property into the rules workspace. On invalidation it
 * reads the property and asks the subclass for the engine's value. When they differ, the subclass
 * writes the property value, and the builder then either runs a full update or is only marked
 * dirty, as RequiresUpdate selects.
 */
using D20RulesEngine;
using System;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public abstract class RulesEnginePropertyStorageAttribute : PropertyStorageAttribute
    {
        Boolean requiresUpdate = false;
        public Boolean RequiresUpdate
        {
            get { return requiresUpdate; }
            set { requiresUpdate = value; }
        }

        protected abstract object GetRulesEngineValue(IRulesEnginePropertyWrapper owner, object propertyValue);
        protected abstract void UpdatePropertyValueInternal(IRulesEnginePropertyWrapper owner, object newValue);

        public override void InvalidateProperty(object owner, IDataSource dataSource, Func<object> currentValueGetter)
        {
            IRulesEnginePropertyWrapper ownerWrapper = owner as IRulesEnginePropertyWrapper;
            if (ownerWrapper.SuspendDirty)
                return;

            var propValue = DeclaringProperty.GetValue(owner, null);
            object wrapperValue = GetRulesEngineValue(ownerWrapper, propValue);

            // Equals compares boxed values, so a different type counts as a difference: a string
            // "3" from the engine against an int 3 triggers a write.
            if (!Equals(wrapperValue, propValue))
            {
                UpdatePropertyValueInternal(ownerWrapper, propValue);
                if (this.RequiresUpdate)
                {
                    ownerWrapper.Builder.Update();
                }
                else
                    ownerWrapper.Builder.MakeDirty();
            }
        }
    }
}
