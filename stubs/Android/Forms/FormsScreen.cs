// Stand-in for the page bookkeeping of the Xamarin.Forms Android platform: which page is on screen (its
// renderers would send Appearing/Disappearing), hardware back, and alerts/action sheets shown as dialogs.
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsScreen
    {
        static readonly object subscriber = new object();
        static bool subscribed;
        static Looper attached;
        static List<Page> visible = new List<Page>();

        internal static void Attach(Looper looper)
        {
            if (attached != looper)
            {
                attached = looper;
                visible = new List<Page>();
                looper.AfterMessage += Update;
            }
            if (subscribed) return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Accept != null) buttons.Add(args.Accept);
                if (args.Cancel != null) buttons.Add(args.Cancel);
                Host.Screen.ShowAlert(new Alert(args.Title, args.Message, buttons, b => args.SetResult(b == args.Accept)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Destruction != null) buttons.Add(args.Destruction);
                buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Cancel != null) buttons.Add(args.Cancel);
                Host.Screen.ShowAlert(new Alert(args.Title, null, buttons, b => args.SetResult(b)));
            });
        }

        /// <summary>The application of the topmost Forms activity, if the app is on screen.</summary>
        public static Application ShownApplication =>
            Host.Activities.OfType<FormsApplicationActivity>().LastOrDefault()?.LoadedApplication;

        /// <summary>The pages on screen, outermost first: the top modal page (else MainPage), then each container's current page.</summary>
        public static IReadOnlyList<Page> VisiblePages()
        {
            var chain = new List<Page>();
            Application app = ShownApplication;
            if (app?.MainPage == null) return chain;
            Page page = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page != null)
            {
                chain.Add(page);
                page = (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>The innermost page on screen.</summary>
        public static Page CurrentPage => VisiblePages().LastOrDefault();

        /// <summary>Sends Disappearing to pages that left the screen and Appearing to those that came on it.</summary>
        public static void Update()
        {
            Page currentPage = CurrentPage;
            if (currentPage != null) StreamImages.Load(currentPage);
            for (int round = 0; round < 10; round++)
            {
                var now = VisiblePages().ToList();
                if (now.SequenceEqual(visible)) return;
                var gone = visible.Where(p => !now.Contains(p)).Reverse().ToList();
                var come = now.Where(p => !visible.Contains(p)).ToList();
                visible = now;
                foreach (var page in gone) page.SendDisappearing();
                foreach (var page in come)
                {
                    page.IsPlatformEnabled = true;
                    page.SendAppearing();
                }
            }
        }

        /// <summary>Hardware back inside the Forms app; false when nothing handled it (the activity then finishes).</summary>
        internal static bool SendBack(Application app)
        {
            Page modal = app.NavigationProxy.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) app.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return app.MainPage?.SendBackButtonPressed() ?? false;
        }
    }
}
