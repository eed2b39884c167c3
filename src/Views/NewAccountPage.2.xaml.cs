using mPass.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace mPass.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewAccountPage : ContentPage
    {
        public NewAccountPage()
        {
            // InitializeComponent also creates the NewAccountViewModel that every binding here
            // relies on.
            InitializeComponent();
        }
    }
}
