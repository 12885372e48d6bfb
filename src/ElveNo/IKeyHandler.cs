/*
 * Contract for handlers whose ProcessInput call reports its result as a bool.
 */
namespace ElveNo
{
    public interface IKeyHandler
    {
        bool ProcessInput();
    }
}
