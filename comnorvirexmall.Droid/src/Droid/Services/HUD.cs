/*
 * Shows a blocking progress dialog for status messages and short toasts for other messages, on the
 * UI thread of whichever activity is current. One static dialog is shared by all instances. A new
 * status replaces it, while a toast or Dismiss closes it and clears the field.
 */
using Android.App;
using Android.Widget;
using com.norvirex.mall.Services;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(com.norvirex.mall.Droid.Services.HUD))]
namespace com.norvirex.mall.Droid.Services
{
    //加载提示：状态消息一直显示到Dismiss，其他消息用Toast显示
    public class HUD : iHUD
    {
        static ProgressDialog dialog;

        static Activity Current => CrossCurrentActivity.Current.Activity;

        //页面会在后台线程调用，统一切换到UI线程
        static void OnUiThread(System.Action action)
        {
            // When no activity is current, the action is dropped without notice.
            Current?.RunOnUiThread(action);
        }

        public void Show_StatusMessage(string StatusMessage)
        {
            OnUiThread(() =>
            {
                // Closes any earlier dialog first, so two dialogs never stack.
                dialog?.Dismiss();
                dialog = ProgressDialog.Show(Current, "", StatusMessage);
            });
        }

        public void Show_Success(string Message) => Show_Toast(Message);

        public void Show_Error(string Message) => Show_Toast(Message);

        public void Show_Toast(string Message)
        {
            OnUiThread(() =>
            {
                // Clearing the field lets a later Dismiss skip a dialog that is already closed.
                dialog?.Dismiss();
                dialog = null;
                Toast.MakeText(Current, Message, ToastLength.Short).Show();
            });
        }

        public void Dismiss()
        {
            OnUiThread(() =>
            {
                dialog?.Dismiss();
                dialog = null;
            });
        }
    }
}
