// Stand-in for UICoreFramework.IShell (the maker's UI library, not served by any registry): the marker of the
// application's shell view model (MainViewModel; the program's own files declare no IShell).
namespace UICoreFramework
{
    public interface IShell
    {
    }
}
