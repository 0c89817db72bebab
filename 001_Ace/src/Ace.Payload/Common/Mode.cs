/*
 * Four modes with implicit values 0 to 3; Install is the default.
 */
namespace Ace.Payload.Common
{
	public enum Mode
	{
		Install,
		Replace,
		Report,
		ConfigureModem
	}
}
