using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : ContentPage
    {
        public DashboardPage()
        {
            // Loads the page from its XAML, which XamlCompilation compiles at build time.
            InitializeComponent();
        }
    }
}
