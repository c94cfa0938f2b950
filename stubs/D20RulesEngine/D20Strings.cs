// A plain stand-in for the D20RulesEngine string tables, written for this project.
namespace D20RulesEngine
{
	public static class D20Strings
	{
		/// <summary>Only named by an alias in SkillInfo.cs; nothing in it is used.</summary>
		public static class NewEquipmentRuleElements
		{
		}
	}
}
