/*
 * The page uses the shared GlobalSettings.viewModel as its data context and, each time it loads,
 * refreshes the project's fitting and show counts from that view model's two lists.
 */
using System.Windows;
using System.Windows.Controls;

using Zenmedex.Utilities;
using Zenmedex.Properties;

using Zenmedex.Dialogs;
using Zenmedex.objects_classes;


namespace Zenmedex.HomePage
{
    /// <summary>
    /// Interaction logic for homepage.xaml
    /// </summary>
    public partial class HomePage : Page
    {
        public HomePage()
        {
            InitializeComponent();

            this.DataContext = GlobalSettings.viewModel;

        }

        //=======================================================
        //Init The Page
        //=======================================================
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The counts are stored as strings, so three fittings become "3". They are recomputed
            // on every load, so list changes made while the page was not shown appear when it
            // returns.
            GlobalSettings.viewModel.ProjectFittingCount = GlobalSettings.viewModel.List_Fittings.Count.ToString();
            GlobalSettings.viewModel.ProjectShowCount = GlobalSettings.viewModel.list_Shows.Count.ToString();
        }
    }
}
