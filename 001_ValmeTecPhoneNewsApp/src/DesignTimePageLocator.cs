/*
 * Declares an empty sealed class with only a public parameterless constructor.
 */
namespace ValmeTec.Phone.NewsApp
{
    public sealed class DesignTimePageLocator
    {
        public DesignTimePageLocator()
        {
        }
    }
}
