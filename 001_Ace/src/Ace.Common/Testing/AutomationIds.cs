namespace Ace.Common.Testing
{
	/// <summary>
	/// Automation ids of the app's controls, for UI tests.
	/// </summary>
	public static class AutomationIds
	{
		public static class VisualElement
		{
			public const string ListSelectItemViewButton = "ListSelectItemViewButton";
			public const string Number = "Number";
			public const string NegativeButton = "NegativeButton";
			public const string PositiveButton = "PositiveButton";
		}
	}
}
