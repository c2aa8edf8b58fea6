/*
 * Opens the category product list for the level code that the push left in App.Release, marking
 * the page source as "GPS".
 */
using Android.App;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送 code：该分类的商品列表
    [Activity(Label = "CategoryActivity")]
    public class CategoryActivity : PushPageActivity
    {
        protected override Page PushPage()
        {
            return new Views.Category.CategoryListPage { LevelCode = App.Release, PageSource = "GPS" };
        }
    }
}
