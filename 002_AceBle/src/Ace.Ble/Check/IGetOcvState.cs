/*
 * Marker interface with no members of its own; it only extends IState.
 */
namespace Ace.Ble.Check
{
    public interface IGetOcvState : IState
    {
    }
}
