/*
 * Shows the account-security screen, displays the signed-in user's phone and e-mail from
 * LoginClass, and routes each button to a bind, change or cash-account page through ViewHelper.
 * The constructor wires every handler once, and OnAppearing refreshes the labels each time the
 * page is shown. The password buttons choose their next page by whether a mobile number is on
 * record. Signing out clears the session and saved credentials, then pops to the navigation root.
 */
using com.norvirex.mall.Helpers;
using com.norvirex.mall.Models;
using com.norvirex.mall.Views.PersonalCenter.AccountManage;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.norvirex.mall.Views.PersonalCenter
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountManagePage : ContentPage
    {
        public string memLoginID { get; set; }
        /// <summary>
        /// A single recognizer, attached to the close image in the constructor; Tgr_Tapped checks
        /// the sender, so it could serve other views too.
        /// </summary>
        TapGestureRecognizer tgr = new TapGestureRecognizer();
        bool loadLocker = true;
        public AccountManagePage()
        {
            InitializeComponent();
            // Hides the system bar, since the page shows its own title label and close image.
            NavigationPage.SetHasNavigationBar(this, false);

            lbl_Title.Text = "账户安全";


            tgr.Tapped += Tgr_Tapped;

            img_Close.GestureRecognizers.Add(tgr);


            btn_BindingMobile.Clicked += Btn_BindingMobile_Clicked;
            btn_BindingEmail.Clicked += Btn_BindingEmail_Clicked;
            btn_ReLoginPass.Clicked += Btn_ReLoginPass_Clicked;
            btn_RePayPass.Clicked += Btn_RePayPass_Clicked;
            btn_CashAccount.Clicked += Btn_CashAccount_Clicked;
            btn_SignOut.Clicked += Btn_SignOut_Clicked;
        }

        private void Btn_SignOut_Clicked(object sender, EventArgs e)
        {
            // Clears the session id and the saved account and password before leaving, so no login
            // data stays after navigation.
            LoginClass.Login_Guid = string.Empty;
            Settings.loginAccount = "";
            Settings.loginPassword = "";
            ViewHelper.AppNavigationPage.Navigation.PopToRootAsync();
        }

        private void Tgr_Tapped(object sender, EventArgs e)
        {
            // Acts only when the tap came from the close image.
            if (sender.Equals(this.img_Close))
            {
                ViewHelper.ClosePage();
            }

        }

        private void Btn_CashAccount_Clicked(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new CashAccountPage());
        }

        /// <summary>
        /// With no mobile number on record this opens the bind page, otherwise the change-binding
        /// page; Type tells that page which password change led there.
        /// </summary>
        private void Btn_RePayPass_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
            {
                ViewHelper.OpenPage(new BindingMobilePage() { Type = "修改支付密码" });
            }
            else
            {
                ViewHelper.OpenPage(new UpdataBindingMobilePage() { Type = "修改支付密码" });
            }

        }

        /// <summary>
        /// Same routing as the payment-password button, with a different Type.
        /// </summary>
        private void Btn_ReLoginPass_Clicked(object sender, EventArgs e)
        {

            if (string.IsNullOrEmpty(LoginClass.Login_Mobile))
            {
                ViewHelper.OpenPage(new BindingMobilePage() { Type = "修改登录密码" });
            }
            else
            {
                ViewHelper.OpenPage(new UpdataBindingMobilePage() { Type = "修改登录密码" });
            }

        }

        private void Btn_BindingEmail_Clicked(object sender, EventArgs e)
        {
            ViewHelper.OpenPage(new BindingEmailPage());
        }

        /// <summary>
        /// No Type is set here, so the opened page runs its plain bind or rebind flow.
        /// </summary>
        private void Btn_BindingMobile_Clicked(object sender, EventArgs e)
        {
            var login_Mobile = LoginClass.Login_Mobile.ToString();
            if (string.IsNullOrEmpty(login_Mobile))
            {

                ViewHelper.OpenPage(new BindingMobilePage());
            }
            else
            {

                ViewHelper.OpenPage(new UpdataBindingMobilePage());
            }
        }
        /// <summary>
        /// Fills the phone and e-mail labels on each appearance, so returning from a bind or change
        /// screen shows the new values.
        /// </summary>
        protected override void OnAppearing()
        {

            base.OnAppearing();
            if (loadLocker)
            {
                var login_Mobile = LoginClass.Login_Mobile.ToString();
                var login_Email = LoginClass.Login_Email.ToString();
                // An empty value sets the label to an empty string instead of keeping text from an
                // earlier appearance.
                if (!string.IsNullOrEmpty(login_Mobile))
                {
                    lbl_Phone.Text = login_Mobile;
                }
                else
                {
                    lbl_Phone.Text = "";
                }
                if (!string.IsNullOrEmpty(login_Email))
                {
                    lbl_Email.Text = login_Email;
                }
                else
                {
                    lbl_Email.Text = "";
                }
            }
        }
    }
}
