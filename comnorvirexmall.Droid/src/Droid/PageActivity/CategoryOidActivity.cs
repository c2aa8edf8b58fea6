/*
 * Opens the product list of a pushed activity venue. App.Release goes in as the oid and
 * App.Odetail as its detail, with page source "O".
 */
using Android.App;
using Xamarin.Forms;

namespace com.norvirex.mall.Droid.PageActivity
{
    //推送 oid：活动专场的商品列表
    [Activity(Label = "CategoryOidActivity")]
    public class CategoryOidActivity : PushPageActivity
    {
        protected override Page PushPage()
        {
            return new Views.Category.CategoryListPage { Ooid = App.Release, Odetail = App.Odetail, PageSource = "O" };
        }
    }
}
