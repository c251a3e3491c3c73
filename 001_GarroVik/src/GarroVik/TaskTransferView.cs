/*
 * A table cell view whose parameterless, native-handle and nib-decoding constructors each call an
 * empty Initialize hook, so construction adds nothing beyond the NSTableCellView base.
 */
using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    public partial class TaskTransferView : NSTableCellView
    {
        public TaskTransferView()
        {
            Initialize();
        }

        public TaskTransferView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public TaskTransferView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
