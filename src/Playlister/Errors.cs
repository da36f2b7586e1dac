using System.Windows;

namespace Playlister
{
    /// <summary>
    /// Shows errors to the user
    /// </summary>
    static class Errors
    {
        public static void ShowErrorMessage(string message)
        {
            // Modal: blocks the calling thread until the user clicks OK.
            MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
