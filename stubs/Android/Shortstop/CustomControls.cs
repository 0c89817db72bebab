// Stands in for Shortstop.Droid.CustomControls (the maker's Android control renderers): Init registers them; nothing is drawn headless.
namespace Shortstop.Droid
{
    public static class CustomControls
    {
        public static void Init()
        {
        }
    }
}
