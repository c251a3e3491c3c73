using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The emoji picker that the SMS screen shows in a popover. A click on an emoji raises
    /// Activated with its text.
    /// </summary>
    public partial class EmojiViewController : NSViewController
    {
        /// <summary>
        /// The emoticons block of Unicode, U+1F600 to U+1F64F, in rows of ten.
        /// </summary>
        private const int _cntFirstEmoji = 0x1F600;
        private const int _cntEmojiCount = 80;
        private const int _cntColumns = 10;
        private const float _cntCellSize = 30.0f;

        public event EventHandler<string> Activated;

        #region Constructors

        public EmojiViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public EmojiViewController(NSCoder coder) : base(coder)
        {
        }

        public EmojiViewController() : base("EmojiView", NSBundle.MainBundle)
        {
        }

        #endregion

        //strongly typed view accessor
        public new EmojiView View
        {
            get
            {
                return (EmojiView)base.View;
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            int rows = (_cntEmojiCount + _cntColumns - 1) / _cntColumns;
            View.Frame = new CGRect(0, 0, _cntColumns * _cntCellSize, rows * _cntCellSize);
            for (int i = 0; i < _cntEmojiCount; i++)
            {
                string emoji = char.ConvertFromUtf32(_cntFirstEmoji + i);
                // The first row is at the top.
                var frame = new CGRect((i % _cntColumns) * _cntCellSize, (rows - 1 - i / _cntColumns) * _cntCellSize, _cntCellSize, _cntCellSize);
                var button = new NSButton(frame) { Title = emoji, Bordered = false };
                button.Activated += (sender, e) => Activated?.Invoke(this, emoji);
                View.AddSubview(button);
            }
        }
    }
}
