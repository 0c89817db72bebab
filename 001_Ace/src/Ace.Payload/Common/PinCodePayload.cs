/*
 * Pairs a mode with either a PIN code or an error flag. The chained constructors set Mode first,
 * and all properties stay writable.
 */
namespace Ace.Payload.Common
{
	public class PinCodePayload : Payload
	{
		public PinCodePayload (Mode mode)
		{
			Mode = mode;
		}

		public PinCodePayload (Mode mode, string pinCode)
			: this (mode)
		{
			PinCode = pinCode;
		}

		public PinCodePayload (Mode mode, bool forceAuthentication)
			: this (mode)
		{
			Error = forceAuthentication;
		}

		public string PinCode { get; set; }

		public Mode Mode { get; set; }

		public bool Error { get; set; }
	}
}
