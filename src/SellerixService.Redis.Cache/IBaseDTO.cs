/*
 * Declares an empty interface; implementing it requires no members.
 */
namespace Sellerix.Types.Interfaces
{
    public interface IBaseDTO
    {
    }
}
