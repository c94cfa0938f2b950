/*
 * A low-priority property-storage attribute: while its owner wrapper has SuspendDirty set, it
 * replaces each incoming value with the old one, so the property doesn't change.
 */
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public class ProtectDuringUpdateAttribute : PropertyStorageAttribute
    {
        public ProtectDuringUpdateAttribute()
            : base()
        {
            Priority = PropertyStoragePriority.Low;
        }

        public override void UpdatePropertyValue<T>(object owner, IDataSource dataSource, T oldValue, ref T newValue)
        {
            var ownerWrapper = owner as IRulesEnginePropertyWrapper;
            if (ownerWrapper.SuspendDirty)
                newValue = oldValue;
        }
    }
}
