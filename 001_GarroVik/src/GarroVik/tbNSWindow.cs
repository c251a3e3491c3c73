/*
 * tbNSWindow is the shared window base. It applies the aqua appearance on construction, can centre
 * itself over the main window and can host a custom title view behind the window frame. Whenever
 * one of these windows becomes key, title views of type tbStandWindowButtonView in every app
 * window are updated to show which window is active. NonRoot is an empty NSView subclass
 * registered for nib use.
 */
using System;
using System.Linq;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    #region tbNSWindow
    [Register("tbNSWindow")]
    public class tbNSWindow : NSWindow, IAlertWindow
    {
        public bool CenterToScreen { get; set; }

        public NSWindow DocWindow { get; set; }

        /// <summary>
        /// IAlertWindow members: ConfirmShow always answers true, and OnShow does nothing.
        /// </summary>
        public bool ConfirmShow()
        {
            return true;
        }

        public void OnShow()
        {
        }

        public EventHandler<AirEventArgs> OnBecomeKeyWindow;

        #region Constructors
        public tbNSWindow()
        {            
            Initialize();
        }

        /// <summary>
        /// Unlike the other constructors, this one skips Initialize, so UseAquaAppearnce is not
        /// called.
        /// </summary>
        public tbNSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen): base(contentRect, aStyle, bufferingType, deferCreation, screen)
        {            
        }

        public tbNSWindow(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public tbNSWindow(NSCoder coder) : base(coder)
        {                        
            Initialize();
        }

        void Initialize()
        {
            this.UseAquaAppearnce();
        }
        #endregion

        NSView _titleView;


        public NSView TitleView {
            get { return _titleView; }          
        }

        public bool RunModal { get; set; }

        /// <summary>
        /// With CenterToScreen set, the window is centred over the main controller's window, or the
        /// main screen if there is none. Example: main frame (100,100,1000,800) and a 400x300
        /// window give origin (400,350).
        /// </summary>
        public override void Center()
        {
            if (CenterToScreen)
            {
                var mainRect = AppDelegate.Share.MCController?.Window.Frame ?? NSScreen.MainScreen.Frame;
                SetFrameOrigin(new CGPoint(mainRect.Left + (mainRect.Width - Frame.Width) / 2, mainRect.Top + (mainRect.Height - Frame.Height) / 2).ToInt());
            }
            else
            { 
                base.Center();
            }
        }

        /// <summary>
        /// Hides the title bar and inserts the view below the first subview of the content view's
        /// superview. fillSize stretches it over the whole window frame, and action runs after
        /// insertion. On macOS before 10.12 the view's layer also gets 4-point rounded corners.
        /// </summary>
        public void SetTitleView(NSView titleView,bool hiddenTitleView=true, Action action = null,bool fillSize = true) {

            _titleView = titleView;            

            this.HideTitleBar();

            if (Common.IsLessMacOS10x12())
            {
                titleView.WantsLayer = true;
                titleView.Layer.CornerRadius = 4;
            }

            ContentView.Superview.AddSubview(_titleView, NSWindowOrderingMode.Below, ContentView.Superview.Subviews[0]);
            if (fillSize)
            {
                _titleView.Frame = new CGRect(CGPoint.Empty, Frame.Size);
            }
            if (action != null)
            {
                action();
            }
        }

        /// <summary>
        /// Title views are updated before AppKit's base handling runs.
        /// </summary>
        public override void BecomeKeyWindow()
        {            
            setWindowState();
            base.BecomeKeyWindow();         
        }

        void onBecomeKeyWindow() {
        }

        /// <summary>
        /// Clears hover on this window's own title view, then walks all app windows and sets
        /// IsActivated true only on the title view of this window. Any failure is logged, not
        /// rethrown.
        /// </summary>
        void setWindowState()
        {            
            try
            {
                if (TitleView != null && this.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>())
                {
                    var v = this.TitleView.ToObject<tbStandWindowButtonView>();
                    v.IsMouseEntered = false;                    
                }

                foreach (var item in NSApplication.SharedApplication.Windows)
                {                    
                    tbNSWindow title = null;
                    bool isKeyWindow = false;                    
                  
                    isKeyWindow = item.IsEqual(this);
                    if (item.IsEqualOrSubclassOf<tbNSWindow>())
                    {
                        title = item.ToObject<tbNSWindow>();
                    }
                    if (title != null && title.TitleView != null && title.TitleView.IsEqualOrSubclassOf<tbStandWindowButtonView>())
                    {
                        var v = title.TitleView.ToObject<tbStandWindowButtonView>();
                        v.IsActivated = isKeyWindow;
                    }                    
                }                
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "setWindowState");
            }
        }

        /// <summary>
        /// Detaches the controller before closing and lets AppKit release the window on close.
        /// </summary>
        public void CloseWindow()
        {
            ReleasedWhenClosed = true;
            WindowController = null;
            Close();
        }
    }
    #endregion

    #region NonRoot
    [Register("NonRoot")]
    public class NonRoot : NSView
    {
		#region Constructors

		// Called when created from unmanaged code
		public NonRoot(IntPtr handle) : base (handle)
		{
			Initialize ();
		}
		
		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public NonRoot(NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}
		
		#endregion
	}
    #endregion

}
