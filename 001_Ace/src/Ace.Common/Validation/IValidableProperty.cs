namespace Ace.Common.Validation
{
	/// <summary>
	/// IValidable property.
	/// </summary>
	public interface IValidableProperty
	{
		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		bool IsValid { get; }

		/// <summary>
		/// Gets the error message.
		/// </summary>
		/// <value>The error message.</value>
		string ErrorMessage { get; }

		/// <summary>
		/// Validate this instance.
		/// </summary>
		bool Validate();
	}
}
