/*
 * Empty interface with no members, so implementing it requires nothing.
 */
namespace MADT.PlayerController
{
    public interface IMADTPControllableCamera
    {
    }
}
