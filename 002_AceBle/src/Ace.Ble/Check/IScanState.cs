/*
 * Marker interface with no members of its own beyond those of IState.
 */
namespace Ace.Ble.Check
{
    public interface IScanState : IState
    {
    }
}
