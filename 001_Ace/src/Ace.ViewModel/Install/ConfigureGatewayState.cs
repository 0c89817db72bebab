/*
 * Three states; None has value zero and is the default when unassigned.
 */
namespace Ace.ViewModel.Install
{
	public enum ConfigureGatewayState
	{
		None,
		Complete,
		NotAvailable
	}
}
