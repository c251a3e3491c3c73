/*
 * Part of FileManagerController. It declares a bit-flag set for the operation buttons and the
 * column order of the transfer table. It also tears down every interface outlet, disposing each
 * view field and clearing it so the controller keeps no references to released native views. The
 * remaining helpers drop a photo from the adapter's list before clearing that node's cache, and
 * match thumbnails against the current catalog node. Those helpers read the shared fields
 * _fileAdapter and _currCatalogNode, which must be set before they are called.
 */
using System;
using SeldeVia;
using AppKit;
using Foundation;
using ImageKit;
using Serilog;

namespace GarroVik
{
    public partial class FileManagerController : NSViewController, ICWindow
    {
        /// <summary>
        /// Each member is a distinct power of two, so several buttons can be combined into one
        /// value with bitwise OR and tested with bitwise AND; for example Upload | Delete is 1 + 16
        /// = 17, and 17 &amp; Download is 0, so Download is not included.
        /// </summary>
        private enum OperateButtonEnum
        {
            /// <summary>
            /// None sets no bit, so a combined value equal to None means no operation is included.
            /// </summary>
            None = 0,
            Upload = 1,
            Download = 2,
            NewFolder = 4,
            Refresh = 8,
            Delete = 16,
            Favorite = 32,
            TurnLeft = 64,
            TurnRight = 128,
            Edit = 256,
            /// <summary>
            /// All ORs the nine single flags: 1+2+4+8+16+32+64+128+256 = 511; a new button needs
            /// the next power of two (512) and must be added here too, otherwise All will not
            /// include it.
            /// </summary>
            All = Upload | Download | NewFolder | Refresh | Delete | Favorite | TurnLeft | TurnRight | Edit
        }

        /// <summary>
        /// Members take the implicit values 0 to 3, so they match column positions only while their
        /// order matches the table's column order; inserting or reordering a member shifts every
        /// later index.
        /// </summary>
        private enum TransTableColumnIndexEnum
        {
            Name,
            Size,
            Progress,
            /// <summary>
            /// Operate is the last column, index 3.
            /// </summary>
            Operate
        }

        /// <summary>
        /// Disposes each outlet view that is still set and then sets its field to null; because
        /// every step is guarded by a null check, a second call, or a call when some outlets were
        /// never connected, skips those fields instead of throwing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            // Outlets are handled one at a time in a fixed list, so an outlet added to the
            // designer needs its own block here or it is not released.
            if (btnEdit != null)
            {
                // Dispose releases the managed wrapper's hold on the native view, and the null
                // assignment that follows keeps later code from reaching a disposed object through
                // this field.
                btnEdit.Dispose();
                btnEdit = null;
            }

            if (browserFile != null)
            {
                browserFile.Dispose();
                browserFile = null;
            }

            if (browserPhoto != null)
            {
                browserPhoto.Dispose();
                browserPhoto = null;
            }

            if (btnBack != null)
            {
                btnBack.Dispose();
                btnBack = null;
            }

            if (btnCancelTip != null)
            {
                btnCancelTip.Dispose();
                btnCancelTip = null;
            }

            if (btnDelete != null)
            {
                btnDelete.Dispose();
                btnDelete = null;
            }

            if (btnDeleteTrans != null)
            {
                btnDeleteTrans.Dispose();
                btnDeleteTrans = null;
            }

            if (btnDownload != null)
            {
                btnDownload.Dispose();
                btnDownload = null;
            }

            if (btnLeft != null)
            {
                btnLeft.Dispose();
                btnLeft = null;
            }

            if (btnMyFavorite != null)
            {
                btnMyFavorite.Dispose();
                btnMyFavorite = null;
            }

            if (btnNewFolder != null)
            {
                btnNewFolder.Dispose();
                btnNewFolder = null;
            }

            if (btnRefresh != null)
            {
                btnRefresh.Dispose();
                btnRefresh = null;
            }

            if (btnRefreshDevices != null)
            {
                btnRefreshDevices.Dispose();
                btnRefreshDevices = null;
            }

            if (btnSelectAll != null)
            {
                btnSelectAll.Dispose();
                btnSelectAll = null;
            }

            if (btnSelectedDevice != null)
            {
                btnSelectedDevice.Dispose();
                btnSelectedDevice = null;
            }

            if (btnStartTrans != null)
            {
                btnStartTrans.Dispose();
                btnStartTrans = null;
            }

            if (btnStopTrans != null)
            {
                btnStopTrans.Dispose();
                btnStopTrans = null;
            }

            if (btnTools != null)
            {
                btnTools.Dispose();
                btnTools = null;
            }

            if (btnTurnPhotoLeft != null)
            {
                btnTurnPhotoLeft.Dispose();
                btnTurnPhotoLeft = null;
            }

            if (btnTurnPhotoRight != null)
            {
                btnTurnPhotoRight.Dispose();
                btnTurnPhotoRight = null;
            }

            if (btnUpload != null)
            {
                btnUpload.Dispose();
                btnUpload = null;
            }

            if (btnViewModel != null)
            {
                btnViewModel.Dispose();
                btnViewModel = null;
            }

            if (btnViewModelPhoto != null)
            {
                btnViewModelPhoto.Dispose();
                btnViewModelPhoto = null;
            }

            if (collectionFile != null)
            {
                collectionFile.Dispose();
                collectionFile = null;
            }

            if (contactSplitView != null)
            {
                contactSplitView.Dispose();
                contactSplitView = null;
            }

            if (horizontalSlider != null)
            {
                horizontalSlider.Dispose();
                horizontalSlider = null;
            }

            if (imgAuthorize != null)
            {
                imgAuthorize.Dispose();
                imgAuthorize = null;
            }

            if (imgError != null)
            {
                imgError.Dispose();
                imgError = null;
            }

            if (imgFail != null)
            {
                imgFail.Dispose();
                imgFail = null;
            }

            if (imgGuidTip != null)
            {
                imgGuidTip.Dispose();
                imgGuidTip = null;
            }

            if (imgGuidTipBg != null)
            {
                imgGuidTipBg.Dispose();
                imgGuidTipBg = null;
            }

            if (imgLoadSystemRootFail != null)
            {
                imgLoadSystemRootFail.Dispose();
                imgLoadSystemRootFail = null;
            }

            if (imgNoTransItems != null)
            {
                imgNoTransItems.Dispose();
                imgNoTransItems = null;
            }

            if (lblGuidTip != null)
            {
                lblGuidTip.Dispose();
                lblGuidTip = null;
            }

            if (lblSearchStatus != null)
            {
                lblSearchStatus.Dispose();
                lblSearchStatus = null;
            }

            if (lblTitle != null)
            {
                lblTitle.Dispose();
                lblTitle = null;
            }

            if (outlineCatalog != null)
            {
                outlineCatalog.Dispose();
                outlineCatalog = null;
            }

            if (outlineFile != null)
            {
                outlineFile.Dispose();
                outlineFile = null;
            }

            if (pathControll != null)
            {
                pathControll.Dispose();
                pathControll = null;
            }

            if (prgPhoto != null)
            {
                prgPhoto.Dispose();
                prgPhoto = null;
            }

            if (prgTurnPhoto != null)
            {
                prgTurnPhoto.Dispose();
                prgTurnPhoto = null;
            }

            if (scrbrowserPhoto != null)
            {
                scrbrowserPhoto.Dispose();
                scrbrowserPhoto = null;
            }

            if (scrCatalog != null)
            {
                scrCatalog.Dispose();
                scrCatalog = null;
            }

            if (scrCollectFile != null)
            {
                scrCollectFile.Dispose();
                scrCollectFile = null;
            }

            if (scrOutlineFile != null)
            {
                scrOutlineFile.Dispose();
                scrOutlineFile = null;
            }

            if (scrtableTrans != null)
            {
                scrtableTrans.Dispose();
                scrtableTrans = null;
            }

            if (splitRightView != null)
            {
                splitRightView.Dispose();
                splitRightView = null;
            }

            if (tableViewTrans != null)
            {
                tableViewTrans.Dispose();
                tableViewTrans = null;
            }

            if (txtGetFileFail != null)
            {
                txtGetFileFail.Dispose();
                txtGetFileFail = null;
            }

            if (txtSearch != null)
            {
                txtSearch.Dispose();
                txtSearch = null;
            }

            if (viewAuthorize != null)
            {
                viewAuthorize.Dispose();
                viewAuthorize = null;
            }

            if (viewBack != null)
            {
                viewBack.Dispose();
                viewBack = null;
            }

            if (viewContact != null)
            {
                viewContact.Dispose();
                viewContact = null;
            }

            if (viewContent != null)
            {
                viewContent.Dispose();
                viewContent = null;
            }

            if (viewFail != null)
            {
                viewFail.Dispose();
                viewFail = null;
            }

            if (viewGuidTip != null)
            {
                viewGuidTip.Dispose();
                viewGuidTip = null;
            }

            if (viewLoadSystemRootFail != null)
            {
                viewLoadSystemRootFail.Dispose();
                viewLoadSystemRootFail = null;
            }

            if (viewStatus != null)
            {
                viewStatus.Dispose();
                viewStatus = null;
            }

            if (viewTools != null)
            {
                viewTools.Dispose();
                viewTools = null;
            }

            if (viewTrans != null)
            {
                viewTrans.Dispose();
                viewTrans = null;
            }

            if (viewTransTool != null)
            {
                viewTransTool.Dispose();
                viewTransTool = null;
            }
        }

        /// <summary>
        /// Prunes the adapter's photo list before deleting the node's cache, so the adapter no
        /// longer holds an entry for the node whose cache is being removed.
        /// </summary>
        private void OnDeleteCacheFile(AirFileNode obj)
        {
            // RemoveAll drops every entry whose FullName matches under the Compare extension in
            // one pass, so duplicate entries for the same path are all removed; when none match,
            // the list is left unchanged.
            _fileAdapter.Photos.RemoveAll(a => a.FullName.Compare(obj.FullName));
            obj.DeleteCache();
        }

        // 当前点击的分类是不是当前图片
        private bool IsThumbnailOfCurrentCatalogName(AirFileNode a)
        {
            // Matches against the catalog node's Name rather than its ThumbnailID, unlike the
            // method below; _currCatalogNode must be non-null or this throws
            // NullReferenceException.
            return a.ThumbnailID.Compare(_currCatalogNode.Name);
        }
        
        // 当前点击的图片数组是不是当前图片
        private bool IsThumbnailOfCurrentCatalog(AirFileNode a)
        {
            // Same test as above, but against the current catalog node's ThumbnailID.
            return a.ThumbnailID.Compare(_currCatalogNode.ThumbnailID);
        }
    }
}
