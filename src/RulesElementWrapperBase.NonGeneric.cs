/*
 * Fixes the generic wrapper base to IRulesEnginePropertyWrapper, so subclasses only pass an id.
 */
using System;
using D20RulesEngine;
using System.Xml.Serialization;
using AlviVik.XAMLUtilities;

namespace RulesEngineCommon
{
    public abstract class RulesElementWrapperBase : RulesElementWrapperBase<IRulesEnginePropertyWrapper>
    {
        public RulesElementWrapperBase(String id)
            : base(id)
        {
        }
    }
}
