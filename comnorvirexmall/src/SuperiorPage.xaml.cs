/*
 * Code-behind for a XAML page that only loads its markup when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall
{
    public partial class SuperiorPage : ContentPage
    {
        public SuperiorPage()
        {
            InitializeComponent();
        }
    }
}
