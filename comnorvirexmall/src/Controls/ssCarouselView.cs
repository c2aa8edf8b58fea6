/*
 * Carousel that cycles pages through three reusable slot views, cv_0 to cv_2, whose left, center
 * and right roles are three wrapping indices into ViewBarList. Pans on bv_pgr, arrow taps and the
 * autoplay timer all end in Carousel_Left or Carousel_Right. Each move animates two slots, then on
 * the main thread rotates the roles, updates CarouselIndex and loads the next page into the slot
 * that wrapped to the far side. IsLayoutRunning blocks a second move until the first finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace com.norvirex.mall.Controls
{
	public class ssCarouselView : ContentView
	{
		/// <summary>
		/// Roles start as cv_0 left, cv_1 center and cv_2 right; all three shift together, so they
		/// stay distinct.
		/// </summary>
		int _ViewBarListIdx_Left = 0;
		int _ViewBarListIdx_Center = 1;
		int _ViewBarListIdx_Right = 2;
		int ViewBarListIdx_Left
		{
			get { return _ViewBarListIdx_Left; }
			// Wraps by one step only, so 3 becomes 0 and -1 becomes 2; callers only ever change it
			// by one.
			set
			{
				if (value < 0)
				{
					_ViewBarListIdx_Left = 2;
					return;
				}
				if (value > 2)
				{
					_ViewBarListIdx_Left = 0;
					return;
				}
				_ViewBarListIdx_Left = value;
			}
		}
		int ViewBarListIdx_Center
		{
			get { return _ViewBarListIdx_Center; }
			set
			{
				if (value < 0)
				{
					_ViewBarListIdx_Center = 2;
					return;
				}
				if (value > 2)
				{
					_ViewBarListIdx_Center = 0;
					return;
				}
				_ViewBarListIdx_Center = value;
			}
		}
		int ViewBarListIdx_Right
		{
			get { return _ViewBarListIdx_Right; }
			set
			{
				if (value < 0)
				{
					_ViewBarListIdx_Right = 2;
					return;
				}
				if (value > 2)
				{
					_ViewBarListIdx_Right = 0;
					return;
				}
				_ViewBarListIdx_Right = value;
			}
		}
		List<ContentView> ViewBarList = new List<ContentView>();
		ContentView cv_Left
		{
			get { return ViewBarList[ViewBarListIdx_Left]; }
		}
		ContentView cv_Center
		{
			get { return ViewBarList[ViewBarListIdx_Center]; }
		}
		ContentView cv_Right
		{
			get { return ViewBarList[ViewBarListIdx_Right]; }
		}

		/// <summary>
		/// Animation length in milliseconds passed to TranslateTo; zero is ignored and keeps the
		/// last value.
		/// </summary>
		uint _Speed = 350;
		public uint Speed
		{
			get { return _Speed; }
			set
			{
				if (value > 0)
				{
					_Speed = value;
				}
			}
		}

		/// <summary>
		/// Set while a move animates; pans, taps and timer ticks are dropped until the main-thread
		/// continuation clears it.
		/// </summary>
		bool IsLayoutRunning;

		bool _ShowArrow = true;
		public bool ShowArrow
		{
			get { return _ShowArrow; }
			set
			{
				_ShowArrow = value;
				img_Left.IsVisible = value;
				img_Right.IsVisible = value;
			}
		}

		public bool ShowPointList
		{
			get { return sl_PointList.IsVisible; }
			set
			{
				sl_PointList.IsVisible = value;
			}
		}

		int _CarouselIndex = 0;
		int CarouselIndex
		{
			get { return _CarouselIndex; }
			// Marks the dot at value as focused and resets the others; skipped when no dot exists
			// at that index.
			set
			{
				_CarouselIndex = value;

				//根据当前索引设置选中项  
				if (sl_PointList.Children.Count > value &&
					sl_PointList.Children[value] is Image)
				{
					(sl_PointList.Children[value] as Image).Source = "ctrl_CarouselView_Foc.png";

					for (int j = 0; j < sl_PointList.Children.Count; j++)
					{
						if (j != value)
						{
							(sl_PointList.Children[j] as Image).Source = "ctrl_CarouselView.png";
						}
					}
				}
			}
		}

		/// <summary>
		/// Moving left shows the next page: always allowed when looping, otherwise refused from the
		/// last page.
		/// </summary>
		bool CanLeft
		{
			get
			{
				if (CarouselLoop)
				{
					return true;
				}

				if (CarouselIndex >= (ViewList.Count - 1))
				{
					return false;
				}

				return true;
			}
		}
		/// <summary>
		/// Moving right shows the previous page, refused at index 0 unless looping.
		/// </summary>
		bool CanRight
		{
			get
			{
				if (CarouselLoop)
				{
					return true;
				}

				if (CarouselIndex == 0)
				{
					return false;
				}

				return true;
			}
		}

		bool _CarouselLoop = true;
		public bool CarouselLoop
		{
			// With two pages or fewer, looping reads as off whatever was set, so both ends become
			// hard stops.
			get
			{
				//小于或等于2时强制轮播为关闭状态.
				if (ViewList.Count <= 2)
					return false;

				return _CarouselLoop;
			}
			set
			{
				_CarouselLoop = value;
			}
		}
		List<ContentView> ViewList = new List<ContentView>();
		double _Spacing;
		public double Spacing
		{
			get { return _Spacing; }
			set
			{
				_Spacing = value;
			}
		}
		bool _AutoPlay;
		public bool AutoPlay
		{
			get { return _AutoPlay; }
			set
			{
				_AutoPlay = value;
			}
		}

		int _AutoPlayTime = 5;
		public int AutoPlayTime
		{
			get { return _AutoPlayTime; }
			set
			{
				if (value > 0)
				{
					_AutoPlayTime = value;
				}
			}
		}

		#region 自定义
		PanGestureRecognizer pgr = new PanGestureRecognizer();
		TapGestureRecognizer tgp = new TapGestureRecognizer();
		RelativeLayout rl_Root = new RelativeLayout()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
		};
		AbsoluteLayout al_Fill = new AbsoluteLayout();
		  BoxView bv_pgr = new BoxView()
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand
		};
		ContentView cv_0 = new ContentView();
		ContentView cv_1 = new ContentView();
		ContentView cv_2 = new ContentView();
		StackLayout sl_PointList = new StackLayout()
		{
			BackgroundColor = Color.Transparent,
			Orientation = StackOrientation.Horizontal
		};
		Image img_Left = new Image()
		{
			Source = "ctrl_Left_Gray.png",
			Opacity=0.5

		};
		Image img_Right = new Image()
		{
			Source = "ctrl_Right_Gray.png",
			Opacity=0.5
		};
		#endregion

		public ssCarouselView()
		{
			ViewBarList.Add(cv_0);
			ViewBarList.Add(cv_1);
			ViewBarList.Add(cv_2);

			//0:cv_Left,cv_Center
			al_Fill.Children.Add(cv_Left,
				new Rectangle(0, 0,
						1,
						1),
				AbsoluteLayoutFlags.All);

			//1:cv_Right
			al_Fill.Children.Add(cv_Right,
				new Rectangle(0, 0,
						1,
						1),
				AbsoluteLayoutFlags.All);

			//2:bv_pgr
			al_Fill.Children.Add(bv_pgr,
				new Rectangle(0, 0,
						1,
						1),
				AbsoluteLayoutFlags.All);

			//3:cv_Center,cv_Left
			al_Fill.Children.Add(cv_Center,
				new Rectangle(0, 0,
						1,
						1),
				AbsoluteLayoutFlags.All);

			// The slot layer fills the root; the dot strip is 20 high at the bottom, spanning 45%
			// to 60% of the width.
			rl_Root.Children.Add(
				view: al_Fill,
				xConstraint: Constraint.Constant(0),
				yConstraint: Constraint.Constant(0),
				widthConstraint: Constraint.RelativeToParent((p) => { return p.Width; }),
				heightConstraint: Constraint.RelativeToParent((p) => { return p.Height; })
				);

			rl_Root.Children.Add(
				view: sl_PointList,
				xConstraint: Constraint.RelativeToParent((p) => { return p.Width * 0.45; }),
				yConstraint: Constraint.RelativeToParent((p) => { return p.Height - 20; }),
				widthConstraint: Constraint.RelativeToParent((p) => { return p.Width * 0.15; }),
				heightConstraint: Constraint.Constant(20)
				) ;

			rl_Root.Children.Add(
				view: img_Left,
				xConstraint: Constraint.Constant(10),
				yConstraint: Constraint.RelativeToParent(p => ArrowTop(p)),
				heightConstraint: Constraint.Constant(40),
				widthConstraint: Constraint.Constant(40)
				);

			rl_Root.Children.Add(
				view: img_Right,
				xConstraint: Constraint.RelativeToParent((p) => { return p.Width - 40 - 10; }),
				yConstraint: Constraint.RelativeToParent((p) => { return p.Height / 2 - 40 / 2; }),
				heightConstraint: Constraint.Constant(40),
				widthConstraint: Constraint.Constant(40)
				);

			this.Content = rl_Root;

			// One tap recognizer is shared by both arrows; Tgp_Tapped tells them apart by sender.
			pgr.TouchPoints = 1;
			pgr.PanUpdated += PanGesture_PanUpdated;
			tgp.Tapped += Tgp_Tapped;
			bv_pgr.GestureRecognizers.Add(pgr);
			img_Left.GestureRecognizers.Add(tgp);
			img_Right.GestureRecognizers.Add(tgp);

			// The interval is read from AutoPlayTime once, here, so it is the default 5 seconds.
			// Returning true keeps the timer repeating, and ticks with AutoPlay off do nothing.
			Device.StartTimer(
				new TimeSpan(
					 0,
					 0,
					 0,
					 AutoPlayTime),
				() =>
					{
						if (AutoPlay)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								Carousel_Left();
							});
						}

						return true;
					});
		}

		void Tgp_Tapped(object sender, EventArgs e)
		{
			// The left arrow advances to the next page, and the right arrow goes back.
			if (sender.Equals(img_Left))
			{
				Carousel_Left();
				return;
			}

			if (sender.Equals(img_Right))
			{
				Carousel_Right();
				return;
			}
		}

		double NewX;
		void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
		{
			if (IsLayoutRunning)
			{
				return;
			}

			if (!sender.Equals(bv_pgr))
			{
				return;
			}

			//没有可滑动数据时取消操作.
			if (ViewList.Count <= 1)
				return;

			switch (e.StatusType)
			{
				case GestureStatus.Running:
					// A drag toward a blocked end is ignored, leaving the slots where they were.
					if (!CanRight && e.TotalX > 0)
					{
						return;
					}

					if (!CanLeft && e.TotalX < 0)
					{
						return;
					}

					// Center follows the finger, with left one width before it and right one width
					// after. For example, width 300 and TotalX -50 put left at -350, center at -50
					// and right at 250.
					cv_Center.TranslationX = e.TotalX;
					cv_Left.TranslationX = -1 * cv_Left.Width + e.TotalX;
					cv_Right.TranslationX = cv_Center.Width + e.TotalX;
					// Last accepted offset; its sign on release picks the direction, and zero
					// moves nothing.
					NewX = e.TotalX;
					break;
				case GestureStatus.Completed:
					if (NewX > 0)
					{
						Carousel_Right();
					}
					else if (NewX < 0)
					{
						Carousel_Left();
					}
					NewX = 0;
					break;
			}
		}

		/// <summary>
		///向左移动并创建换行的
		///控件为:cv_Right
		///</summary>
		public void Carousel_Left()
		{
			if (IsLayoutRunning)
			{
				return;
			}

			if (!CanLeft)
				return;

			// Next page index with wrap: with 4 pages at index 3, center becomes 0 and the new
			// right page is 1.
			int idx_Center = CarouselIndex + 1;
			if (idx_Center >= ViewList.Count)
			{
				idx_Center = 0;
			}

			int idx_Right = idx_Center + 1;
			if (idx_Right >= ViewList.Count)
			{
				idx_Right = 0;
			}

			IsLayoutRunning = true;

			// Only the center slide is awaited; both slides use the same Speed.
			cv_Right.TranslateTo(0, 0, Speed);
			cv_Center.TranslateTo(-1 * (cv_Center.Width), 0, Speed).ContinueWith(t =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Rotating all roles by one turns the old center into left, the old right into
					// center and the old left into right.
					ViewBarListIdx_Left++;
					ViewBarListIdx_Center++;
					ViewBarListIdx_Right++;
					CarouselIndex = idx_Center;

					// The recycled slot is refilled only if another left move is possible; either
					// way it is parked one width to the right.
					if (CanLeft)
					{
						cv_Right.Content = ViewList[idx_Right];
					}
					cv_Right.TranslationX = cv_Center.Width;

					IsLayoutRunning = false;
				});
			});


		}
		/// <summary>
		///向右移动并创建换行的
		///控件为:cv_Left
		///</summary>
		public void Carousel_Right()
		{
			if (IsLayoutRunning)
			{
				return;
			}

			if (!CanRight)
				return;

			// Previous page index with wrap: at index 0 of 4 pages, center becomes 3 and the new
			// left page is 2.
			int idx_Center = CarouselIndex - 1;
			if (idx_Center < 0)
			{
				idx_Center = ViewList.Count - 1;
			}

			int idx_Left = idx_Center - 1;
			if (idx_Left < 0)
			{
				idx_Left = ViewList.Count - 1;
			}

			IsLayoutRunning = true;

			cv_Left.TranslateTo(0, 0, Speed);
			cv_Center.TranslateTo(cv_Center.Width, 0, Speed).ContinueWith(t =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// Reverse rotation: the old center becomes right, the old left becomes center
					// and the old right becomes left.
					ViewBarListIdx_Left--;
					ViewBarListIdx_Center--;
					ViewBarListIdx_Right--;
					CarouselIndex = idx_Center;

					// The recycled slot is refilled only if another right move is possible; either
					// way it is parked one width to the left.
					if (CanRight)
					{
						cv_Left.Content = ViewList[idx_Left];
					}
					cv_Left.TranslationX = -1 * cv_Center.Width;

					IsLayoutRunning = false;
				});
			});

		}

		public void AddView(ContentView view)
		{
			ViewList.Add(view);

			// The first page goes to center and the second to right. Every later page overwrites
			// the left slot, so with 4 pages it holds index 3, the page a backward wrap from 0
			// shows.
			if (ViewList.Count == 1)
			{
				cv_Center.Content = view;
			}
			else if (ViewList.Count == 2)
			{
				cv_Right.Content = view;
			}
			else
			{
				cv_Left.Content = view;
			}

			sl_PointList.Children.Add(new Image()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				WidthRequest = 4,
				Source = "ctrl_CarouselView.png",
				Opacity=0.7
			});
		}

		double ArrowTop(RelativeLayout p)
		{
			return (p.Height / 2 - img_Left.Height / 2);
		}

		bool AutoPlayTick()
		{
			if (AutoPlay)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					Carousel_Left();
				});
			}

			return true;
		}
	}
}
