/*
 * Shows a horizontally sliding carousel of ContentView pages, with indicator dots and optional
 * arrow buttons. Two containers take turns: one shows the current page, and the other is loaded
 * with the next page and placed one width off to the side. Both containers then slide over 250 ms,
 * and the boolean that picks their roles is flipped once the outgoing move finishes. Pages come in
 * through AddView, which also adds a dot and attaches the shared pan recognizer. Arrow taps and
 * finished swipes both go to Carousel_Left or Carousel_Right, which work out the next index and
 * wrap around when looping is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall
{
    /// <summary>
    /// 可滑动轮播View
    /// </summary>
    public class ssCarouselView:ContentView
    {

        /// <summary>
        /// Starts true, which matches the arrow images being visible by default.
        /// </summary>
        bool _ShowArrow = true;
        /// <summary>
        /// 显示左右箭头
        /// </summary>
        public bool ShowArrow
        {
            // Writes straight through to both arrow images, so the arrows and their tap targets
            // are shown or hidden together.
            set {
                _ShowArrow = value;
                img_Left.IsVisible = value;
                img_Right.IsVisible = value;
            }
            get {
                return _ShowArrow;
            }
        }

        #region 主体布局
        /// <summary>
        /// The layout that holds everything below; its children are placed by constraints, so their
        /// sizes follow the control's own size.
        /// </summary>
        RelativeLayout rl_Root = new RelativeLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };

        /// <summary>
        /// The two page containers. Which one is on screen depends on vBool, not on their names.
        /// </summary>
        ContentView cv_Center = new ContentView();
        ContentView cv_Hide = new ContentView();

        /// <summary>
        /// Holds one dot per added page, in the same order as ViewList, so dot i marks page i.
        /// </summary>
        StackLayout sl_PointList = new StackLayout()
        {
            BackgroundColor = Color.Transparent,
            Orientation = StackOrientation.Horizontal
        };

        Image img_Left = new Image()
        {
            Source = "ctrl_Left_Gray.png",
            Opacity = 0.5
        };
        Image img_Right = new Image() {
                    Source = "ctrl_Right_Gray.png",
            Opacity = 0.5
        };
        #endregion


        #region 辅助控件
        /// <summary>
        /// One pan recognizer shared by cv_Center and by every added page, all handled by
        /// PanGesture_PanUpdated.
        /// </summary>
        PanGestureRecognizer panGesture = new PanGestureRecognizer();
        /// <summary>
        /// One tap recognizer serves both arrows; Tgp_Tapped tells them apart by the sender.
        /// </summary>
        TapGestureRecognizer tgp = new TapGestureRecognizer();

        /// <summary>
        /// When true, cv_Center is the current container and cv_Hide is the incoming one; each
        /// finished slide flips it.
        /// </summary>
        bool vBool = true;

        // True while a slide runs; arrows and swipes are ignored until it finishes.
        bool IsLayoutRunning;

        /// <summary>
        /// Container currently in view; incomingView is always the other one, which receives the incoming
        /// page.
        /// </summary>
        ContentView currentView {
            get {
                if (vBool) {
                    return cv_Center;
                }
                return cv_Hide;
            }
        }
        ContentView incomingView
        {
            get {
                if (vBool) {
                    return cv_Hide;
                }

                return cv_Center;
            }
        }

        /// <summary>
        /// Pages in the order they were added; CarouselIndex indexes into this list.
        /// </summary>
        List<ContentView> ViewList = new List<ContentView>();

        #region 轮播点
        /// <summary>
        /// 轮播指针
        /// </summary>
        int _CarouselIndex=0;
        /// <summary>
        /// Setting the index also restyles the dots. If a dot exists at that position and it is an
        /// Image, it gets the focused image and every other dot gets the plain one. With 3 dots and
        /// value 1, dot 1 is lit and dots 0 and 2 are plain. An index with no matching dot is
        /// stored, but the dots are left as they were.
        /// </summary>
        int CarouselIndex {
            set {
                _CarouselIndex = value;

                //点容器
                if (sl_PointList.Children.Count > value) {
                    //当前操作点亮
                    if (sl_PointList.Children[value] is Image) {
                        (sl_PointList.Children[value] as Image).Source = "ctrl_CarouselView_Foc.png";

                        for (int i = 0; i < sl_PointList.Children.Count; i++) {
                            if (i != value) {
                                (sl_PointList.Children[i] as Image).Source = "ctrl_CarouselView.png";
                            }
                        }
                    }
                   
                }
            }
            get {
                return _CarouselIndex;
            }
        }
        #endregion

        /// <summary>
        /// Controls wrapping in both directions. When false, moving past the last page or before
        /// the first one does nothing.
        /// </summary>
        bool _CarouselLoop = true;
        /// <summary>
        /// 无限轮播
        /// </summary>
        public bool CarouselLoop
        {
            set {
                _CarouselLoop = value;
            }
            get {
                return _CarouselLoop;
            }
        }
        /// <summary>
        /// Gap between cv_Center's right edge and the position that cv_Hide's layout constraint
        /// gives it.
        /// </summary>
        double _Spacing = 0;
        public double Spacing
        {
            set {
                _Spacing = value;
            }
            get {
                return _Spacing;
            }
        }
        bool _AutoPlay = false;
        public bool AutoPlay
        {
            set {
                _AutoPlay = value;
            }
            get {
                return _AutoPlay;
            }
        }
        #endregion

        public ssCarouselView()
        {
            //拼装根布局
            rl_Root.Children.Add(cv_Hide,
                    Constraint.RelativeToView(cv_Center, (Parent, sibling) =>
                    {
                        return sibling.X + sibling.Width + Spacing;
                    }),
                    Constraint.RelativeToView(cv_Center, (parent, sibling) =>
                    {
                        return sibling.Y + 0;
                    }),
                    Constraint.RelativeToParent((p) =>
                    {
                        return p.Width;
                    }),
                    Constraint.RelativeToParent((p) =>
                    {
                        return p.Height;
                    })
            );

            rl_Root.Children.Add(
                cv_Center,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.RelativeToParent((p) =>
                    {
                        return p.Width;
                    }),
                    Constraint.RelativeToParent((p) =>
                    {
                        return p.Height;
                    })
            );

            //放轮播点
            rl_Root.Children.Add(sl_PointList,
                Constraint.RelativeToParent((p) =>
                {
                    // The dot strip covers the middle 70% of the width in a 20-high band along the
                    // bottom. For example, a width of 400 gives x 60 and width 280.
                    return p.Width * 0.15;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return p.Height - 20;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return p.Width * 0.7;
                }),
                Constraint.Constant(20)
            );


            // The left arrow is 40×40, sits 10 from the left edge and is centred vertically using
            // its measured height.
            rl_Root.Children.Add(img_Left,
                   Constraint.Constant(10),
                   Constraint.RelativeToParent((p) =>
                   {
                       return p.Height / 2 - img_Left.Height / 2;
                   }),
                   Constraint.Constant(40),
                   Constraint.Constant(40)
            );


            rl_Root.Children.Add(img_Right,
                   Constraint.RelativeToParent((p) =>
                   {
                       // Mirrors the left arrow, 10 from the right edge; a width of 400 puts it at
                       // x 350. Its vertical centring uses a fixed half height of 20.
                       return p.Width - 40 - 10;
                   }),
                   Constraint.RelativeToParent((p) =>
                   {
                       return p.Height / 2 - 20;
                   }),
                   Constraint.Constant(40),
                   Constraint.Constant(40)
            );

            //Content
            Content = rl_Root;

            // Only one-finger drags are tracked. The recognizer goes on cv_Center here, and
            // AddView puts it on each page as well.
            panGesture.TouchPoints = 1;
            panGesture.PanUpdated += PanGesture_PanUpdated;
            tgp.Tapped += Tgp_Tapped;
            //左右箭头
                cv_Center.GestureRecognizers.Add(panGesture);//平移
                img_Left.GestureRecognizers.Add(tgp);
                img_Right.GestureRecognizers.Add(tgp);

        }

        private void Tgp_Tapped(object sender, EventArgs e)
        {
            // Compares against the two arrow instances; a tap from any other sender does nothing.
            if (sender.Equals(img_Left))
            {
                Carousel_Left();
            }
            else if (sender.Equals(img_Right))
            {
                Carousel_Right();
            }
        }

        double NewX;
        /// <summary>
        /// Started clears NewX and Running keeps the latest TotalX. On Completed, drags shorter
        /// than 40 units are ignored, a rightward drag goes back a page and a leftward drag goes
        /// forward.
        /// </summary>
        private void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Other statuses, such as Canceled, match no case, so no page change happens.
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    NewX = 0;
                    break;
                case GestureStatus.Running:
                    NewX = e.TotalX; ;
                    break;
                case GestureStatus.Completed:
                    // For example, a 30-unit drag does nothing, a drag of -120 calls
                    // Carousel_Left, and a drag of +120 calls Carousel_Right.
                    if(Math.Abs(NewX) < 40)
                    {
                        return;
                    }
                    if (NewX > 0)
                    {
                        Carousel_Right();
                    }
                    else
                    {
                        Carousel_Left();
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves forward one page: the new page comes in from the right and the current one leaves
        /// to the left. Nothing happens with fewer than two pages or while a slide is still
        /// running.
        /// </summary>
        public void Carousel_Left() {

            if (ViewList.Count <= 1 || IsLayoutRunning) {
                return;
            }

            int newIndex = CarouselIndex + 1;

            // Past the last page, it wraps to 0 when looping, so 3 pages at index 2 go to 0.
            // Otherwise it returns with nothing changed.
            if (newIndex >= ViewList.Count) {
                //如果支持无限循环
                if (CarouselLoop)
                {
                    newIndex = 0;
                }
                else {
                    return;
                }
            }

            
            // The index and the dots change before the slide starts, so the dots update at once.
            CarouselIndex = newIndex;

            // The outgoing container ends one full width to the left of the visible area.
            double outX = - 1 * cv_Center.Width;

            //设置隐藏容器值
            incomingView.Content = ViewList[newIndex];
            //设置初始坐标
            incomingView.Layout(new Rectangle(cv_Center.Width, cv_Center.Y, cv_Center.Width, cv_Center.Height));

            // Both moves run together over 250 ms. The incoming container was first placed one
            // width to the right, so it slides in while currentView slides out to the left.
            IsLayoutRunning = true;
            incomingView.LayoutTo(new Rectangle(0, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250);
            // Roles swap only after currentView's move completes, on the main thread.
            currentView.LayoutTo(new Rectangle(outX, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250).ContinueWith(t=> {
                Device.BeginInvokeOnMainThread(() => { vBool = !vBool; IsLayoutRunning = false; });
            });
            
        }

        /// <summary>
        /// Moves back one page, the mirror of Carousel_Left: the incoming page is placed one width
        /// to the left and the current one leaves to the right.
        /// </summary>
        public void Carousel_Right() {

            if (ViewList.Count <= 1 || IsLayoutRunning) {
                return;
            }
            int newIndex = CarouselIndex - 1;





            //左滑，View向右侧移动

            if (newIndex < 0)
            {
                //如果支持无限循环
                if (CarouselLoop)
                {
                    // For example, 3 pages at index 0 wrap to index 2.
                    newIndex = ViewList.Count - 1;
                }
                else
                {
                    return;
                }
            }

            
            CarouselIndex = newIndex;

            // The outgoing container ends one full width to the right.
            double outX = cv_Center.Width;


            //设置隐藏容器值
            incomingView.Content = ViewList[newIndex];
            //设置初始坐标
            incomingView.Layout(new Rectangle(-1 * cv_Center.Width, cv_Center.Y, cv_Center.Width, cv_Center.Height));

            // Shares the running flag with Carousel_Left, so taps and swipes made during either
            // slide are dropped.
            IsLayoutRunning = true;
            incomingView.LayoutTo(new Rectangle(0, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250);
            // As in Carousel_Left, the roles swap and the flag clears on the main thread once this
            // move completes.
            currentView.LayoutTo(new Rectangle(outX, cv_Center.Y, cv_Center.Width, cv_Center.Height), 250).ContinueWith(t=> {
                Device.BeginInvokeOnMainThread(() => { vBool = !vBool; IsLayoutRunning = false; });
            });
            
        }

        #region 方法

        /// <summary>
        /// Adds a page to the end of the list, adds its dot, and hooks up swiping.
        /// </summary>
        public void AddView(ContentView view)
        {
            ViewList.Add(view);

            // The first page goes straight into cv_Center with no animation. Later pages appear
            // only when the user navigates to them.
            if (ViewList.Count == 1) {
                cv_Center.Content = view;
            }

            // Each dot is 4 wide and starts unfocused; CarouselIndex changes its image later.
            Image img = new Image() {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 4,
                Source = "ctrl_CarouselView.png",
                Opacity = 0.7
        };



            sl_PointList.Children.Add(img);
            // Lets swipes that start over the page's content also move the carousel.
            view.GestureRecognizers.Add(panGesture);
        }

        #endregion
    }

   

    #region ssCustomImage

    /// <summary>
    /// Gets its height from its width: it reports the width constraint as its width and width
    /// divided by ratio as its height, ignoring heightConstraint. A width of 320 gives a height of
    /// 175.
    /// </summary>
    public class ssCustomImage : Image
    {
        double ratio = 1.8285714285714285;
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(widthConstraint, widthConstraint / ratio));
        }
    }

    #endregion
}
