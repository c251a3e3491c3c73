using Foundation;
using ObjCRuntime;
using AppKit;
using System.CodeDom.Compiler;

namespace GarroVik {
	[Register ("SMSRecordController")]
	partial class SMSRecordController {
		[Outlet]
		AppKit.NSArrayController arrayController { get; set; }

		[Outlet]
		AppKit.NSBox box_DeleteMod { get; set; }

		[Outlet]
		AppKit.NSButton btnBack { get; set; }

		[Outlet]
		AppKit.NSButton btnCancel { get; set; }

		[Outlet]
		AppKit.NSButton btnDelete { get; set; }

		[Outlet]
		AppKit.NSButton btnDeleteMode { get; set; }

		[Outlet]
		AppKit.NSButton btnExpression { get; set; }

		[Outlet]
		AppKit.NSButton btnNewMessage { get; set; }

		[Outlet]
		AppKit.NSButton btnOption { get; set; }

		[Outlet]
		AppKit.NSButton btnRefreshDevices { get; set; }

		[Outlet]
		AppKit.NSButton btnSelectedDevice { get; set; }

		[Outlet]
		AppKit.NSButton btnSend { get; set; }

		[Outlet]
		AppKit.NSCollectionView collectionView { get; set; }

		[Outlet]
		AppKit.NSSplitView contactSplitView { get; set; }

		[Outlet]
		AppKit.NSImageView imgError { get; set; }

		[Outlet]
		AppKit.NSImageView imgNoRecord { get; set; }

		[Outlet]
		AppKit.NSTextField lblDelete { get; set; }

		[Outlet]
		AppKit.NSTextField lblLoadding { get; set; }

		[Outlet]
		AppKit.NSTextField lblSendTip { get; set; }

		[Outlet]
		AppKit.NSTextField lblSMSCount { get; set; }

		[Outlet]
		AppKit.NSTextField lblTitle { get; set; }

		[Outlet]
		GarroVik.TBWebView newSMSWebView { get; set; }

		[Outlet]
		AppKit.NSScrollView scrViewContact { get; set; }

		[Outlet]
		GarroVik.tbScrollView scrViewDevices { get; set; }

		[Outlet]
		AppKit.NSScrollView scrViewExpression { get; set; }

		[Outlet]
		GarroVik.TBWebView smsWebView { get; set; }

		[Outlet]
		AppKit.NSProgressIndicator syncLoadding { get; set; }

		[Outlet]
		GarroVik.TBTableView tbvContact { get; set; }

		[Outlet]
		GarroVik.TBTableView tbvDevices { get; set; }

		[Outlet]
		AppKit.NSTextView txtContent { get; set; }

		[Outlet]
		AppKit.NSSearchField txtSearch { get; set; }

		[Outlet]
		AppKit.NSView viewBack { get; set; }

		[Outlet]
		AppKit.NSView viewContact { get; set; }

		[Outlet]
		AppKit.NSView viewContent { get; set; }

		[Outlet]
		AppKit.NSView viewLoadding { get; set; }

		[Outlet]
		GarroVik.WhiteView viewNoRecord { get; set; }

		[Outlet]
		AppKit.NSView viewSearch { get; set; }

		[Outlet]
		AppKit.NSView viewSendSMS { get; set; }

		void ReleaseDesignerOutlets ()
		{
			if (lblSendTip != null) {
				lblSendTip.Dispose ();
				lblSendTip = null;
			}

			if (btnOption != null) {
				btnOption.Dispose ();
				btnOption = null;
			}

			if (arrayController != null) {
				arrayController.Dispose ();
				arrayController = null;
			}

			if (box_DeleteMod != null) {
				box_DeleteMod.Dispose ();
				box_DeleteMod = null;
			}

			if (btnBack != null) {
				btnBack.Dispose ();
				btnBack = null;
			}

			if (btnCancel != null) {
				btnCancel.Dispose ();
				btnCancel = null;
			}

			if (btnDelete != null) {
				btnDelete.Dispose ();
				btnDelete = null;
			}

			if (btnDeleteMode != null) {
				btnDeleteMode.Dispose ();
				btnDeleteMode = null;
			}

			if (btnExpression != null) {
				btnExpression.Dispose ();
				btnExpression = null;
			}

			if (btnNewMessage != null) {
				btnNewMessage.Dispose ();
				btnNewMessage = null;
			}

			if (btnRefreshDevices != null) {
				btnRefreshDevices.Dispose ();
				btnRefreshDevices = null;
			}

			if (btnSelectedDevice != null) {
				btnSelectedDevice.Dispose ();
				btnSelectedDevice = null;
			}

			if (btnSend != null) {
				btnSend.Dispose ();
				btnSend = null;
			}

			if (collectionView != null) {
				collectionView.Dispose ();
				collectionView = null;
			}

			if (contactSplitView != null) {
				contactSplitView.Dispose ();
				contactSplitView = null;
			}

			if (imgError != null) {
				imgError.Dispose ();
				imgError = null;
			}

			if (imgNoRecord != null) {
				imgNoRecord.Dispose ();
				imgNoRecord = null;
			}

			if (lblDelete != null) {
				lblDelete.Dispose ();
				lblDelete = null;
			}

			if (lblLoadding != null) {
				lblLoadding.Dispose ();
				lblLoadding = null;
			}

			if (lblSMSCount != null) {
				lblSMSCount.Dispose ();
				lblSMSCount = null;
			}

			if (lblTitle != null) {
				lblTitle.Dispose ();
				lblTitle = null;
			}

			if (newSMSWebView != null) {
				newSMSWebView.Dispose ();
				newSMSWebView = null;
			}

			if (scrViewContact != null) {
				scrViewContact.Dispose ();
				scrViewContact = null;
			}

			if (scrViewDevices != null) {
				scrViewDevices.Dispose ();
				scrViewDevices = null;
			}

			if (scrViewExpression != null) {
				scrViewExpression.Dispose ();
				scrViewExpression = null;
			}

			if (smsWebView != null) {
				smsWebView.Dispose ();
				smsWebView = null;
			}

			if (syncLoadding != null) {
				syncLoadding.Dispose ();
				syncLoadding = null;
			}

			if (tbvContact != null) {
				tbvContact.Dispose ();
				tbvContact = null;
			}

			if (tbvDevices != null) {
				tbvDevices.Dispose ();
				tbvDevices = null;
			}

			if (txtContent != null) {
				txtContent.Dispose ();
				txtContent = null;
			}

			if (txtSearch != null) {
				txtSearch.Dispose ();
				txtSearch = null;
			}

			if (viewBack != null) {
				viewBack.Dispose ();
				viewBack = null;
			}

			if (viewContact != null) {
				viewContact.Dispose ();
				viewContact = null;
			}

			if (viewContent != null) {
				viewContent.Dispose ();
				viewContent = null;
			}

			if (viewLoadding != null) {
				viewLoadding.Dispose ();
				viewLoadding = null;
			}

			if (viewNoRecord != null) {
				viewNoRecord.Dispose ();
				viewNoRecord = null;
			}

			if (viewSearch != null) {
				viewSearch.Dispose ();
				viewSearch = null;
			}

			if (viewSendSMS != null) {
				viewSendSMS.Dispose ();
				viewSendSMS = null;
			}
		}
	}
}
