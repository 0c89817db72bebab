namespace Ace.Common
{
	/// <summary>
	/// Event arguments carrying one value.
	/// </summary>
	public class EventArgs<T> : System.EventArgs
	{
		/// <summary>
		/// Wraps a single value so an event can carry it without a dedicated args class.
		/// </summary>
		public EventArgs(T value)
		{
			Value = value;
		}

		public T Value { get; }
	}
}
