namespace Ace.ViewModel.Common
{
	/// <summary>
	/// Display state.
	/// </summary>
	public enum DisplayState
	{
		/// <summary>
		/// Input is first, so a newly created state starts at Input.
		/// </summary>
		Input,
		Connecting,
		Complete,
		Failed,
		UserInfo
	}
}
