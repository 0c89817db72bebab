/*
 * Two report kinds; Install has value zero, so it is the default.
 */
namespace Ace.Common
{
	public enum ReportType
	{
		Install,
		Replace
	}
}
