/*
 * Content page whose constructor only loads its XAML-declared layout through InitializeComponent,
 * with no other setup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.MainView
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColumnDetailsListPage : ContentPage
    {
        public ColumnDetailsListPage()
        {
            InitializeComponent();
           
        }
    }
}
