/*
 * Builds the window's controls and then binds them to a new MainViewModel, which scans the drives
 * for folder files as it is created.
 */
using System.Windows;


using Playlister.Model;
using Playlister.ViewModel;
using System.Windows.Controls;


namespace Playlister
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window 
    {
        public MainWindow()
        {           
            InitializeComponent();
            this.DataContext = new MainViewModel();
        }      
    }
}
