using MallServer;
using Xunit;

namespace MallTests
{
    /// <summary> Jobs D1-D6: log in, register, reset the password, WeChat and QQ sign-in and share, account security. </summary>
    public class AccountTests
    {
        /// <summary> The code of the last SMS the server "sent" to the mobile (what the person reads on the phone). </summary>
        static string Sms(Mall mall, string mobile)
        {
            // Reads the table under the store's lock. Last throws when no sms row for the mobile
            // exists yet, so a step that sends a code must come before this call.
            lock (mall.Store.Sync)
            {
                return Store.Text(mall.Store.Table("sms").Last(r => Store.Text(r, "Mobile") == mobile), "Code");
            }
        }

        /// <summary> Binds the mobile on the BindingMobilePage on screen. </summary>
        static string Bind(Mall mall, string mobile)
        {
            // btnGetCode must come before Sms is read, since Sms fails until an sms row for this
            // mobile exists; the returned dump is the screen after submitting.
            mall.Do("type ety_Mobile " + mobile);
            mall.Do("tap btnGetCode");
            return mall.Screen("type ety_Code " + Sms(mall, mobile), "tap btn_Submit");
        }

        [Fact] // D1
        public void LogIn_OpensThePersonalCentreOfTheMember()
        {
            using var mall = new Mall();
            // LogInFrom starts from the footer's center tab, so a successful login lands on the
            // personal centre showing the member's name.
            string screen = mall.LogInFrom("center", "13800138000", "abc123456");
            Assert.Contains("page PersonalPage", screen);
            Assert.Contains("lbl_username \"张伟\"", screen);
            Assert.Contains("toast: 登陆成功", screen);
        }

        [Fact]
        public void LogIn_EmptyFieldsOrAWrongPassword_StaysOnTheLoginPage()
        {
            using var mall = new Mall();
            // The empty form is submitted before any credentials are typed; the second try uses
            // abc12345, one character short of the real password abc123456.
            Assert.Contains("toast: 请输入账户名和密码！", mall.Screen("tap btn_Footer_center", "tap btn_Submit"));
            string screen = mall.LogIn("13800138000", "abc12345");
            Assert.Contains("page LoginPage", screen);
            Assert.Contains("toast: 账号密码不正确！", screen);
        }

        [Fact]
        public void LogIn_AnAccountWithoutMobile_BindsOneThenFinishesTheLogin()
        {
            using var mall = new Mall();
            // lisi2017 has no bound mobile, so its login stops at the binding page and only
            // finishes after Bind.
            Assert.Contains("page BindingMobilePage", mall.LogInFrom("center", "lisi2017", "lisi8888"));
            string screen = Bind(mall, "13811112222");
            Assert.Contains("page PersonalPage", screen);
            Assert.Contains("lbl_username \"李四\"", screen);
            // One back step reaches MainPage, so neither the login page nor the binding page is
            // left under the personal centre.
            Assert.Contains("page MainPage", mall.Screen("back"));
        }

        [Fact]
        public void LogIn_FromTheCartOfTheCategoryPage_EndsOnTheCart()
        {
            using var mall = new Mall();
            // Signed out, the cart tab opened from the category page shows the login page, and the
            // login must then end on the cart.
            Assert.Contains("page LoginPage", mall.Screen("tap btn_Footer_cate", "tap btn_Footer_cart"));
            string screen = mall.LogIn("13800138000", "abc123456");
            Assert.Contains("page CartPage", screen);
        }

        [Fact]
        public void LogIn_FromTheFreeTakePage_ByPasswordOrQQ_ReturnsThere()
        {
            using var mall = new Mall();
            mall.Screen("tap btn_Footer_center", "tap Stack_QQ");
            Bind(mall, "13866667777");
            mall.Screen("tap stack_AccountManage", "tap btn_SignOut");
            Assert.Contains("page LoginPage", mall.Screen("push free", "tap 免费拿 1"));
            // With the openid now bound, tapping QQ signs in at once and returns to the free-take
            // page that asked for the login.
            string screen = mall.Screen("tap Stack_QQ");
            Assert.Contains("page CenterFreeNaPage", screen);
            Assert.DoesNotContain("activity: QQActivity", screen);
            Assert.Contains("page CenterFreeNaPage", mall.Screen("back"));
            // The same round again by password: sign out, reopen the free-take item, then log in
            // as 13800138000.
            mall.Screen("back", "tap btn_Footer_center", "tap stack_AccountManage", "tap btn_SignOut");
            mall.Screen("push free", "tap 免费拿 1");
            Assert.Contains("page CenterFreeNaPage", mall.LogIn("13800138000", "abc123456"));
        }

        [Fact] // D2
        public void Register_WithTheSmsCode_LogsInAndGivesTheNewMemberVoucher()
        {
            using var mall = new Mall();
            // The code is sent when btn_Next accepts the mobile, which is why Sms can be read on
            // the next line.
            Assert.Contains("page VerifyPage", mall.Screen("tap btn_Footer_center", "tap lbl_Reg", "type ety_Mobile 13822223333", "tap btn_Next"));
            string screen = mall.Screen("type ety_Verify " + Sms(mall, "13822223333"), "type ety_PassWord abc12345", "tap btn_Verify");
            Assert.Contains("toast: 注册成功！", screen);
            Assert.Contains("toast: 恭喜得到优惠券哦,请到我的卷包查看吧", screen);
            // A member registered by mobile shows the mobile as the user name.
            Assert.Contains("lbl_username \"13822223333\"", mall.Screen("tap btn_Footer_center"));
        }

        [Fact]
        public void Register_RefusesAMemberMobileAWrongCodeAWeakPasswordAndNoAgreement()
        {
            using var mall = new Mall();
            // 13800138000 is already a member, so registration is refused before any code is sent.
            Assert.Contains("toast: 该手机号已注册，请直接登录",
                mall.Screen("tap btn_Footer_center", "tap lbl_Reg", "type ety_Mobile 13800138000", "tap btn_Next"));
            mall.Screen("type ety_Mobile 13822223333", "tap btn_Next");
            string code = Sms(mall, "13822223333");
            // Picks a code that surely differs from the sent one: 000000, or 111111 when 000000
            // was the code sent.
            Assert.Contains("toast: 短信验证失败！", mall.Screen("type ety_Verify " + (code == "000000" ? "111111" : "000000"), "type ety_PassWord abc12345", "tap btn_Verify"));
            // 12345678 has digits only, so it breaks the letters-plus-digits rule even with the
            // right code.
            Assert.Contains("toast: 请输入6-16位英文+数字组合密码！", mall.Screen("type ety_Verify " + code, "type ety_PassWord 12345678", "tap btn_Verify"));
            // im_pressed unticks the agreement; with everything else valid, only that toast is
            // left, and the page stays VerifyPage.
            Assert.Contains("toast: 请勾选用户协议后，再进行注册！", mall.Screen("type ety_PassWord abc12345", "tap im_pressed", "tap btn_Verify"));
            Assert.Contains("page VerifyPage", mall.Screen("show"));
        }

        [Fact] // D3
        public void ResetPassword_WithTheSmsCode_ThenLogsInWithTheNewOne()
        {
            using var mall = new Mall();
            // Looking up ceshi-wang shows the mobile that the code goes to.
            string screen = mall.Screen("tap btn_Footer_center", "tap lbl_Retrieve", "type ety_Account ceshi-wang", "tap btn_Confirm");
            Assert.Contains("lbl_Phone \"13900139000\"", screen);
            // The new password holds & and +, which form and URL encoding must keep intact for the
            // later login with it to succeed.
            screen = mall.Screen("type ety_VerifyCode " + Sms(mall, "13900139000"), "type ety_PassWord new&pass+1", "type ety_PassWords new&pass+1", "tap btnSubmit");
            Assert.Contains("toast: 修改密码成功！", screen);
            Assert.Contains("page LoginPage", screen);
            Assert.Contains("lbl_username \"王芳\"", mall.LogIn("ceshi-wang", "new&pass+1"));
        }

        [Fact]
        public void ResetPassword_UnknownAccountNoMobileMismatchOrWrongCode()
        {
            using var mall = new Mall();
            // An unknown account is sent to the register page; back returns to the login page for
            // the next tries.
            string screen = mall.Screen("tap btn_Footer_center", "tap lbl_Retrieve", "type ety_Account nobody", "tap btn_Confirm");
            Assert.Contains("toast: 该账号还没有注册哦，快去注册吧", screen);
            Assert.Contains("page RegisterPage", screen);
            // lisi2017 exists but has no mobile, so no code can be sent for it.
            Assert.Contains("toast: 该账户并未绑定手机！", mall.Screen("back", "tap lbl_Retrieve", "type ety_Account lisi2017", "tap btn_Confirm"));
            mall.Screen("type ety_Account 13800138000", "tap btn_Confirm");
            string code = Sms(mall, "13800138000");
            // The first try differs only in the repeat field. The second retypes only
            // ety_PassWords to match, which leaves just the wrong code to be refused.
            Assert.Contains("toast: 密码输入不一致！", mall.Screen("type ety_VerifyCode " + code, "type ety_PassWord newpass1", "type ety_PassWords newpass2", "tap btnSubmit"));
            Assert.Contains("toast: 短信验证错误！", mall.Screen("type ety_VerifyCode " + (code == "000000" ? "111111" : "000000"), "type ety_PassWords newpass1", "tap btnSubmit"));
        }

        [Fact] // D4
        public void WeChatLogin_ANewUserBindsAMobile_ThenSignsInStraightAway()
        {
            using var mall = new Mall();
            // A WeChat user the server does not know yet goes to the binding page first.
            Assert.Contains("page BindingMobilePage", mall.Screen("tap btn_Footer_center", "tap Stack_WX"));
            string screen = Bind(mall, "13844445555");
            Assert.Contains("page PersonalPage", screen);
            Assert.Contains("lbl_username \"微信用户\"", screen);
            screen = mall.Screen("tap stack_AccountManage", "tap btn_SignOut", "tap btn_Footer_center", "tap Stack_WX");
            Assert.Contains("page PersonalPage", screen);
            // WXApi.Answer starts WXEntryActivity to carry WeChat's code; the final dump must not
            // list that activity.
            Assert.DoesNotContain("activity: WXEntryActivity", screen);
        }

        [Fact] // D5
        public void QQLogin_BindingTheMobileOfAnAccount_SignsInToThatAccount()
        {
            using var mall = new Mall();
            Assert.Contains("page BindingMobilePage", mall.Screen("tap btn_Footer_center", "tap Stack_QQ"));
            // 13800138000 already belongs to 张伟, so binding it joins the QQ sign-in to that
            // account and signs in as 张伟.
            string screen = Bind(mall, "13800138000");
            Assert.Contains("page PersonalPage", screen);
            Assert.Contains("lbl_username \"张伟\"", screen);
            Assert.DoesNotContain("activity: QQActivity", screen);
        }

        [Fact] // D6
        public void AccountSecurity_ChangeTheLoginPasswordAfterAnSms_SignOutAndLogInWithIt()
        {
            using var mall = new Mall();
            mall.LogInFrom("center", "13800138000", "abc123456");
            // btnGetCode on the login-password page sends the code to the account's own mobile,
            // read back two lines later.
            mall.Screen("tap stack_AccountManage", "tap btn_ReLoginPass", "tap btnGetCode");
            string screen = mall.Screen("type ety_Code " + Sms(mall, "13800138000"), "type ety_PassWord newpw123", "type ety_PassWords newpw123", "tap btn_Submit");
            Assert.Contains("toast: 修改密码成功！", screen);
            Assert.Contains("page MainPage", mall.Screen("tap btn_SignOut"));
            // The old password is refused and the login page stays, so the next step retypes only
            // the password.
            Assert.Contains("toast: 账号密码不正确！", mall.LogInFrom("center", "13800138000", "abc123456"));
            Assert.Contains("page PersonalPage", mall.Screen("type ety_Password newpw123", "tap btn_Submit"));
        }

        [Fact]
        public void AccountSecurity_PayPasswordEmailWithdrawalAccountAndAMobileTakenByAnother()
        {
            using var mall = new Mall();
            mall.LogInFrom("center", "13800138000", "abc123456");
            mall.Screen("tap stack_AccountManage", "tap btn_RePayPass", "tap btnGetCode");
            // The pay password changes through the same SMS step, and the store keeps the new
            // value in PayPwd as typed.
            Assert.Contains("toast: 修改密码成功！", mall.Screen("type ety_Code " + Sms(mall, "13800138000"), "type ety_PassWord 112233", "type ety_PassWords 112233", "tap btn_Submit"));
            Assert.Equal("112233", Store.Text(mall.Member("13800138000"), "PayPwd"));
            // zw.example has no @ and is refused; the valid address saved next shows up on the
            // account page later.
            Assert.Contains("toast: 邮箱格式不正确", mall.Screen("tap btn_BindingEmail", "type ety_Email zw.example", "tap btn_Submit"));
            mall.Screen("type ety_Email zw@new.example", "tap btn_Submit");
            mall.Screen("tap btn_CashAccount", "type ety_RealName 张伟", "type ety_AliPayAccount zw@alipay.example", "tap btn_Submit");
            Assert.Contains("ety_AliPayAccount \"zw@alipay.example\"", mall.Screen("tap btn_CashAccount"));
            Assert.Contains("lbl_Email \"zw@new.example\"", mall.Screen("back", "back", "tap stack_AccountManage"));
            // Changing the mobile first verifies the current one by SMS, which leaves the binding
            // page on screen for the new number.
            mall.Screen("tap btn_BindingMobile", "tap btnGetCode");
            mall.Screen("type ety_Code " + Sms(mall, "13800138000"), "tap btn_Submit");
            // 13900139000 belongs to ceshi-wang, so binding it to 张伟 is refused.
            Assert.Contains("toast: 该手机号已绑定其他账号", Bind(mall, "13900139000"));
        }
    }
}
