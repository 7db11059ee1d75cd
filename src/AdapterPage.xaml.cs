/*
 * A tabbed page with no navigation bar that passes Prism's navigating-to parameters on to each
 * child tab, so every tab gets the same parameters.
 */
using Prism;
using Prism.Ioc;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Common;

namespace MotorNet
{
    public partial class AdapterPage : TabbedPage, INavigatingAware
    {
        public AdapterPage()
        {
            
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

        }

        public void OnNavigatingTo(INavigationParameters parameters)
        {
            foreach (var child in Children)
            {
                PageUtilities.OnNavigatingTo(child, parameters);
            }

        }

    }
}
