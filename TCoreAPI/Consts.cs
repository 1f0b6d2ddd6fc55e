using System.Windows;

namespace TCoreAPI
{
    /// <summary>
    /// Named values the screens share.
    /// </summary>
    public static class Consts
    {
        /// <summary>Visibility values of an element.</summary>
        public static class WindowsVisibility
        {
            public const Visibility VISIBLE = Visibility.Visible;
        }
    }
}
