/*
 * Composes an icon, a caption, a new-item badge and an optional bottom line inside a
 * RelativeLayout, with the icon left of or above the caption depending on TextDock. The
 * constructor only builds the views. The icon, caption and badge enter the layout when TextDock is
 * assigned, and the line when LineSize is assigned. Each goes through a ShowChildren method that
 * removes its child and adds it again with fresh constraints. The relative constraint lambdas read
 * IcoSize, HasNewSize and LineSize when layout runs.
 */
using Xamarin.Forms;

namespace com.norvirex.mall
{
    public class ssImageButton : ContentView
    {
        public enum TextDockEnum
        {
            Right,
            Footer
        }


        private TextDockEnum _TextDock;
        /// <summary>
        /// OS3新增按钮图片显示停靠样式
        /// </summary>
        public TextDockEnum TextDock
        {
            get { return _TextDock; }
            set
            {
                // Reassigning re-adds all three children so their constraints follow the new dock;
                // until it is set at least once, no icon, caption or badge is shown.
                _TextDock = value;
                ShowChildren_Ico();
                ShowChildren_Text();
                ShowChildren_HasNew();
            }
        }

        /// <summary>
        /// 图标资源
        /// </summary>
        public ImageSource Ico
        {
            get { return img_Ico.Source; }
            set
            {
                img_Ico.Source = value;
            }
        }
        /// <summary>
        /// 图标大小
        /// <para>值类型范围为8~120之间 为霍德布局提供的值</para>
        /// </summary>
        private double _IcoSize;

        public double IcoSize
        {
            get { return _IcoSize; }
            set
            {
                // Only the value is stored and no layout is requested, so a change shows at the
                // next layout pass, when the constraint lambdas read it.
                _IcoSize = value;

            }
        }
        /// <summary>
        /// 图标提示的文本内容
        /// </summary>
        public string Text
        {
            get { return lbl_Text.Text; }
            set
            {
                lbl_Text.Text = value;

            }
        }


        /// <summary>
        /// 文本内容尺寸
        /// <para>值类型范围为8~120之间 为霍德布局提供的值</para>
        /// </summary>
        public double TextSize
        {
            get { return lbl_Text.FontSize; }
            set
            {
                lbl_Text.FontSize = value;

            }
        }


        /// <summary>
        /// 文本内容颜色
        /// </summary>
        public Color TextColor
        {
            get { return lbl_Text.TextColor; }
            set
            {
                lbl_Text.TextColor = value;

            }
        }

        private bool _HasNew;
        /// <summary>
        /// OSV3新增是否有提示
        /// </summary>
        public bool HasNew
        {
            get { return _HasNew; }
            set
            {
                _HasNew = value;
                // This only toggles visibility; the badge is placed in the layout only once
                // TextDock has been set.
                img_HasNew.IsVisible = value;

            }
        }

        private double _HasNewSize;
        /// <summary>
        /// 提示图片尺寸
        /// </summary>
        public double HasNewSize
        {
            get { return _HasNewSize; }
            // The badge position reads this value at layout, but its width and height are fixed
            // when ShowChildren_HasNew runs, so a later change moves the badge without resizing it
            // until TextDock is set again.
            set { _HasNewSize = value; }
        }
        /// <summary>
        /// OSV3新增线条大小
        /// </summary>
        public double LineSize
        {
            get { return box_Line.HeightRequest; }
            set
            {
                // Setting the height also re-adds the line at the bottom; box_Line starts hidden,
                // so LineVisible must also be true for it to appear.
                box_Line.HeightRequest = value;
                ShowChildren_Line();

            }
        }

        /// <summary>
        /// OSV3新增线条颜色
        /// </summary>
        public Color LineColor
        {
            get { return box_Line.BackgroundColor; }
            set { box_Line.BackgroundColor = value; }
        }

        /// <summary>
        /// OSV3新增线条是否启用
        /// </summary>
        public bool LineVisible
        {
            get { return box_Line.IsVisible; }
            set { box_Line.IsVisible = value; }
        }

        readonly RelativeLayout rl_Root;
        readonly Image img_Ico;
        readonly Label lbl_Text;
        readonly Image img_HasNew;
        readonly BoxView box_Line;

        public ssImageButton()
        {
            // These assign backing fields before the child views exist, so neither setter touches
            // a view yet.
            IcoSize = 20;
            HasNewSize = 10;
            rl_Root = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
            };
            img_Ico = new Image
            {
                Aspect = Aspect.AspectFit
            };
            lbl_Text = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
            img_HasNew = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = "ctrl_HasNew.png",
                IsVisible = false,
            };
            box_Line = new BoxView()
            {
                IsVisible = false,
            };

            Content = rl_Root;
        }

        /// <summary>
        /// 加载Ico对象到界面
        /// </summary>
        void ShowChildren_Ico()
        {
            // Removing first keeps repeated TextDock assignments from adding the same child twice.
            if (rl_Root.Children.Contains(img_Ico))
            {
                rl_Root.Children.Remove(img_Ico);
            }
            rl_Root.Children.Add(img_Ico
                , Constraint.Constant(0)
                , Constraint.Constant(0)
                , Constraint.RelativeToParent(parent =>
                {
                    // With the Right dock the icon is a full-height column IcoSize wide; with
                    // Footer it is a full-width strip IcoSize high at the top.
                    return (TextDock == TextDockEnum.Footer) ? parent.Width : IcoSize;
                })
                , Constraint.RelativeToParent(parent =>
                {
                    return (TextDock == TextDockEnum.Footer) ? IcoSize : parent.Height;
                })
                );

        }

        /// <summary>
        /// 加载Text对象到界面
        /// </summary>
        void ShowChildren_Text()
        {
            if (rl_Root.Children.Contains(lbl_Text))
            {
                rl_Root.Children.Remove(lbl_Text);
            }
            // The caption fills the space the icon leaves. E.g. IcoSize 20 in a 100x40 parent:
            // Right gives x 20, width 80, height 40; Footer gives y 20, width 100, height 20. A
            // size smaller than IcoSize clamps to 0 instead of going negative.
            rl_Root.Children.Add(lbl_Text
                , Constraint.RelativeToParent(parent =>
                {
                    return (TextDock == TextDockEnum.Footer) ? 0 : IcoSize;
                })
                , Constraint.RelativeToParent(parent =>
                {
                    return (TextDock == TextDockEnum.Footer) ? IcoSize : 0;
                })
                , Constraint.RelativeToParent(parent =>
                {
                    return (TextDock == TextDockEnum.Footer) ? parent.Width : parent.Width - IcoSize > 0 ? parent.Width - IcoSize : 0;
                })
                , Constraint.RelativeToParent(parent =>
                {
                    return (TextDock == TextDockEnum.Footer) ? parent.Height - IcoSize > 0 ? parent.Height - IcoSize : 0 : parent.Height;
                })
                );

        }

        /// <summary>
        /// 加载HasNew对象到界面
        /// </summary>
        void ShowChildren_HasNew()
        {
            if (rl_Root.Children.Contains(img_HasNew))
            {
                rl_Root.Children.Remove(img_HasNew);
            }
            // The badge's top-right corner sits at 80% of the width and 30% of the height: for a
            // 100x40 parent and HasNewSize 10, x = 70, y = 2, size 10x10.
            rl_Root.Children.Add(img_HasNew
                , Constraint.RelativeToParent(parent =>
                {
                    return 0.8 * parent.Width - HasNewSize;
                })
                , Constraint.RelativeToParent(parent =>
                {
                    return 0.3 * parent.Height - HasNewSize;
                })
                , Constraint.Constant(HasNewSize)
                , Constraint.Constant(HasNewSize)
                );

        }

        /// <summary>
        /// 加载Line对象到界面
        /// </summary>
        void ShowChildren_Line()
        {
            if (rl_Root.Children.Contains(box_Line))
            {
                rl_Root.Children.Remove(box_Line);
            }
            // The line spans the full width with its bottom edge on the parent's: LineSize 2 in a
            // 40-high parent puts it at y 38. The height constant captures LineSize at this call,
            // which is why the LineSize setter re-adds the child.
            rl_Root.Children.Add(box_Line
                , Constraint.Constant(0)
                , Constraint.RelativeToParent(parent =>
                {
                    return parent.Height - LineSize;
                })
                , Constraint.RelativeToParent(parent =>
                {
                    return parent.Width;
                })
                , Constraint.Constant(LineSize)
                );

        }

    }
}
