/*
 * Wraps a rules element as a loot item filed under its rules-element type, with no added category
 * membership.
 */
using D20RulesEngine;

namespace RulesEngineCommon {
	public class CustomItem : LootItem {
		public unsafe CustomItem(RulesElement* element) : base(element) {
		}

		public override unsafe string CategoryName { get { return Workspace.RulesElementType(Element); } }

		protected override void InitializeCategoryMembership() {
		}
	}
}
