/*
 * Exposes a pointer to the shared interfaces for unsafe callers.
 */
namespace Telsalin
{
    public interface ISZendaVia
    {
        unsafe sTelsalinInterfaces* get_sdyalog();
    }
}
