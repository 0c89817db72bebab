/*
 * Payload for a mode plus either account details or a PIN code. Each constructor fills only its
 * own set and leaves the other strings null, and only Mode stays settable.
 */
namespace Ace.Payload.Common
{
	public class ModeInfoPayload : Payload
	{
		public ModeInfoPayload (string companyName, string authCode, string userName, Mode mode)
		{
			CompanyName = companyName;
			AuthCode = authCode;
			UserName = userName;
			Mode = mode;
		}

		public ModeInfoPayload (Mode mode, string pinCode)
		{
			Mode = mode;
			PinCode = pinCode;
		}

		public ModeInfoPayload () { }

		public string CompanyName { get; }

		public string AuthCode { get; }

		public string UserName { get; }

		public Mode Mode { get; set; }

		public string PinCode { get; }
	}
}
