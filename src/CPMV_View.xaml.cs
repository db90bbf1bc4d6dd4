/*
 * Code-behind for the modal input window, bound to the view model; Select hides the window while
 * the model prompts for a drawing selection, then closes it.
 */
using System.Windows;
namespace CPMV
{
    public partial class CPMV_View : Window
    {
        private CPMV_ViewModel _vm;

        public CPMV_View(CPMV_ViewModel vm)
        {
            _vm = vm;
            InitializeComponent();
            DataContext = _vm;
        }

        private void Click_Select(object sender, RoutedEventArgs e)
        {
            Hide();
            _vm.Generate();
            Close();

        }

        private void Click_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
