using System.Windows;

namespace Playlister
{
    /// <summary>
    /// Interaction logic for StatusWindow.xaml
    /// </summary>
    public partial class StatusWindow : Window
    {
        public StatusWindow()
        {
            // Loads the XAML-defined content; named elements are null before this call.
            InitializeComponent();
        }
    }
}
