// WARNING
//
// This file has been generated automatically by Visual Studio to store outlets and
// actions made in the UI designer. If it is removed, they will be lost.
// Manual changes to this file may not be handled correctly.
//
using Foundation;
using System.CodeDom.Compiler;

namespace GarroVik
{
    [Register ("TBSheetWindowController")]
    partial class TBSheetWindowController
    {
        [Outlet]
        AppKit.NSButton btn_AddFriend_Cancel { get; set; }

        [Outlet]
        AppKit.NSButton btn_AddFriend_Confirm { get; set; }

        [Outlet]
        AppKit.NSButton btn_Cancel { get; set; }

        [Outlet]
        AppKit.NSButton btn_Confirm { get; set; }

        [Outlet]
        AppKit.NSButton btn_Privacy { get; set; }

        [Outlet]
        AppKit.NSButton chk_Remember { get; set; }

        [Outlet]
        AppKit.NSImageView img_AddFriend_Icon { get; set; }

        [Outlet]
        AppKit.NSImageView img_Icon { get; set; }

        [Outlet]
        AppKit.NSTextField lbl_AddFriend_Account { get; set; }

        [Outlet]
        AppKit.NSTextField lbl_AddFriend_Fail { get; set; }

        [Outlet]
        AppKit.NSTextField lblTitle { get; set; }

        [Outlet]
        AppKit.NSProgressIndicator progress { get; set; }

        [Outlet]
        AppKit.NSTextField txt_AddFriend_Account { get; set; }

        [Outlet]
        AppKit.NSTextView txtContent { get; set; }

        [Outlet]
        AppKit.NSView viewAddFriend { get; set; }

        [Outlet]
        AppKit.NSView viewOffline { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (progress != null) {
                progress.Dispose ();
                progress = null;
            }

            if (btn_AddFriend_Cancel != null) {
                btn_AddFriend_Cancel.Dispose ();
                btn_AddFriend_Cancel = null;
            }

            if (btn_AddFriend_Confirm != null) {
                btn_AddFriend_Confirm.Dispose ();
                btn_AddFriend_Confirm = null;
            }

            if (btn_Cancel != null) {
                btn_Cancel.Dispose ();
                btn_Cancel = null;
            }

            if (btn_Confirm != null) {
                btn_Confirm.Dispose ();
                btn_Confirm = null;
            }

            if (btn_Privacy != null) {
                btn_Privacy.Dispose ();
                btn_Privacy = null;
            }

            if (chk_Remember != null) {
                chk_Remember.Dispose ();
                chk_Remember = null;
            }

            if (img_AddFriend_Icon != null) {
                img_AddFriend_Icon.Dispose ();
                img_AddFriend_Icon = null;
            }

            if (img_Icon != null) {
                img_Icon.Dispose ();
                img_Icon = null;
            }

            if (lbl_AddFriend_Account != null) {
                lbl_AddFriend_Account.Dispose ();
                lbl_AddFriend_Account = null;
            }

            if (lbl_AddFriend_Fail != null) {
                lbl_AddFriend_Fail.Dispose ();
                lbl_AddFriend_Fail = null;
            }

            if (lblTitle != null) {
                lblTitle.Dispose ();
                lblTitle = null;
            }

            if (txt_AddFriend_Account != null) {
                txt_AddFriend_Account.Dispose ();
                txt_AddFriend_Account = null;
            }

            if (txtContent != null) {
                txtContent.Dispose ();
                txtContent = null;
            }

            if (viewAddFriend != null) {
                viewAddFriend.Dispose ();
                viewAddFriend = null;
            }

            if (viewOffline != null) {
                viewOffline.Dispose ();
                viewOffline = null;
            }
        }
    }
}
