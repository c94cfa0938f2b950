/*
 * Declares the contracts that tie property wrappers to a character builder. Each wrapper reaches
 * its builder through Builder. The builder exposes the rules workspace, the character data, dirty
 * marking and updates.
 */
using System;
using System.Xml.Serialization;
using AlviVik.XAMLUtilities;
using D20RulesEngine;

namespace RulesEngineCommon
{
    public interface ICharacterBuilderState : IRulesEnginePropertyWrapper
    {
        D20Workspace Workspace { get; }

        void MakeDirty();

        void Update(Boolean quickUpdate, Boolean isNewChar);

        CharacterBuilderData CharacterData { get; }

        unsafe void InfoViewer(RulesElement* elem);

        unsafe void ConcatViewer(RulesElement* elem);
    }

    public interface IEquippedLootSlotOwner : IRulesEnginePropertyWrapper
    {
        ObservableList<IRulesEnginePropertyWrapper> EquippedLoot { get; }
    }

    public interface IRulesElementWrapper
    {
        unsafe RulesElement* Element { get; }

        unsafe RulesElement* ExtraInfoElement { get; }
    }

    public interface IRulesEnginePropertyWrapper
    {
        ICharacterBuilderState Builder { get; }

        /// <summary>
        /// While true, the storage attributes in this document neither read nor write the
        /// workspace, and ProtectDuringUpdate keeps a property's old value.
        /// </summary>
        Boolean SuspendDirty { get; set; }

        void Update();
    }
}
