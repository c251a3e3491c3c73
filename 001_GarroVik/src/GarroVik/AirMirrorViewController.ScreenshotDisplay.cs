/*
 * Takes incoming mirror frames on the main thread and turns them into the displayed image.
 * doTransAirMirrorScreenshot drops frames from a stopped session, another display mode or an older
 * connection. It records geometry from full frames, then either replaces the cached screenshot or
 * paints a partial frame onto it through combinImage. The cached image lives in imgScreenshotObj,
 * which disposes its previous value on assignment, so callers store copies. displayImage rotates
 * and scales that image through getRotateImage, then hands it to the image view and to recording.
 * showviewScreenshot computes the zoom scale and lays out the window, and setFirstScreenshotStatus
 * runs the start-up work when the first frame arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;
using CoreMedia;
using CoreVideo;
using AVFoundation;
using ObjCRuntime;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using InvokeMainMethod = System.Action;
using Serilog;
using System.IO.Compression;

namespace GarroVik
{
    public partial class AirMirrorViewController : NSViewController
    {
        /// <summary>
        /// Holds the current screenshot. Assigning a new value disposes the previous image, so the
        /// property owns what it holds; callers therefore store copies (see the Copy calls) of
        /// images they dispose themselves.
        /// </summary>
        private NSImage imgScreenshotObj
        {
            get
            {
                return _imgScreenshot;
            }
            set
            {
                if (_imgScreenshot != null)
                {
                    // The pool drains autoreleased objects created while releasing the native
                    // image.
                    using (new NSAutoreleasePool())
                    {
                        _imgScreenshot.Dispose();
                        _imgScreenshot = null;
                    }
                }
                _imgScreenshot = value;
            }
        }

        /// <summary>
        /// Handles one frame event and takes ownership of e: the finally block disposes it on every
        /// path through the try. A call from another thread is re-posted to the main thread and
        /// returns at once, so only the main-thread invocation disposes e.
        /// </summary>
        private void doTransAirMirrorScreenshot(AirMirrorScreenshotArgs e)
        {
            if (!NSThread.IsMain)
            {
                InvokeOnMainThread(() =>
                {
                    doTransAirMirrorScreenshot(e);
                });
                return;
            }

            try
            {
                // Frames are dropped, and only logged, when the mirror has stopped, when they
                // belong to a different display mode, or when their connection counter differs
                // from the device's current one, which filters out late frames from an earlier
                // connection.
                if (Device.AirMirror.IsStopped)
                {
                    Log.Information("doTransAirMirrorScreenshot->Device.AirMirror.IsStopped:{0},{1}", Device.AirMirror.IsStopped, Device.Info);
                    return;
                }
                if (e.ImageMode != _displayMode)
                {
                    Log.Information("doTransAirMirrorScreenshot->e.ImageMode:{0},_displayMode:{1},{2}", e.ImageMode, _displayMode, Device.Info);
                    return;
                }
                if (e.CurrentConnect != Device.AirMirror.CurrentConnect)
                {
                    Log.Information("doTransAirMirrorScreenshot->e.CurrentConnect:{0},Device.AirMirror.CurrentConnect:{1},{2}", e.CurrentConnect, Device.AirMirror.CurrentConnect, Device.Info);
                    return;
                }
                // Reset in finally, so this flag is true only while a frame is being processed.
                _isTransScreenshot = true;
                string fromModule = "doTransAirMirrorScreenshot";
                using (new NSAutoreleasePool())
                {
                    if (e.IsFirst)
                    {
                        // A display rect located at the origin marks a frame that covers the whole
                        // screen, and only such first frames reset the geometry.
                        if (e.DisplayRect.Location.IsEmpty)
                        {
                            // Geometry is reset when nothing is shown yet or the size changed.
                            // Clearing imgScreenshotObject makes setFirstScreenshotStatus rebuild
                            // it from this frame.
                            if (_rtDisplay.IsEmpty || !_rtDisplay.Equals(e.DisplayRect))
                            {
                                currentRotation = e.Rotation;
                                currentDisplay = e.DisplayRect;
                                screenRotation = e.ScreenRotation;
                                // The real resolution is captured once. In VDS mode a Left or
                                // Right screen rotation swaps the sides, so 1080x2340 becomes
                                // 2340x1080.
                                if (_realResolution.IsEmpty)
                                {
                                    if (isVdsMode)
                                    {
                                        switch (e.ScreenRotation)
                                        {
                                            case ScreenRotationEnum.Left:
                                            case ScreenRotationEnum.Right:
                                                _realResolution = new CGRect(0, 0, e.RealScreenRect.Height, e.RealScreenRect.Width);
                                                break;
                                            case ScreenRotationEnum.Unknown:
                                            case ScreenRotationEnum.Bottom:
                                            default:
                                                _realResolution = e.RealScreenRect;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        _realResolution = e.RealScreenRect;
                                    }
                                }
                                imgScreenshotObject = null;
                            }
                            setFirstScreenshotStatus(e, fromModule);
                        }
                    }

                    // Throwing here skips rendering; the catch logs it as a warning and finally
                    // still disposes the event.
                    if (!Device.AirMirror.IsRunning)
                    {
                        throw new Exception(string.Format("doTransAirMirrorScreenshot->isrunning is false ({0})", Device.Info));
                    }

                    // A rotation change is applied only for full frames. refreshDisplay is forced
                    // so the layout is rebuilt even when the rect itself is unchanged.
                    if (_currentRotation != e.Rotation && !_rtDisplay.IsEmpty)
                    {
                        if (e.DisplayRect.Location.IsEmpty)
                        {
                            currentRotation = e.Rotation;
                            refreshDisplay(e.DisplayRect, fromModule, true);
                        }
                    }
                    if (_screenRotation != e.ScreenRotation && !_rtDisplay.IsEmpty)
                    {
                        if (e.DisplayRect.Location.IsEmpty)
                        {
                            screenRotation = e.ScreenRotation;
                        }
                    }
                    // Outside camera mode, a frame can be drawn only once a display rect and a
                    // base image exist. Camera mode sizes the display from the frame itself below.
                    if (!isCameraMode && (_rtDisplay.IsEmpty || imgScreenshotObj == null))
                    {
                        throw new Exception(string.Format("_rtScreenshot is {0} or _imgScreenshot is {1}, IsFirst = {2}, Device : {3}", 
                                                          _rtDisplay.IsEmpty ? "empty" : _rtDisplay.ToString(), imgScreenshotObj == null ? "null" : "has value",
                                                          e.IsFirst, Device.Info));
                    }
                    // Built from the CGImage when one is present, otherwise decoded from the raw
                    // image data.
                    var imgTemp = e.CGImage != null ? new NSImage(e.CGImage, e.DisplayRect.Size) : e.ImageData.ToImage(fromModule);
                    if (imgTemp.IsValid())
                    {
                        // Stream frames are whole images and replace the screenshot. In VDS mode
                        // the frame size also becomes the display resolution.
                        if (Device.AirMirror.UseStream)
                        {
                            if (isVdsMode)
                            {
                                var rtTemp = new CGRect(0, 0, imgTemp.Size.Width, imgTemp.Size.Height);
                                setDisplayResolution(rtTemp);
                            }
                            imgScreenshotObj = (NSImage)imgTemp.Copy();
                        }
                        else
                        {
                            // Without a usable base image a partial frame cannot be composited, so
                            // it is treated as a full frame.
                            if (imgScreenshotObject == null || imgScreenshotObject.Size.IsEmpty)
                            {
                                e.IsFirst = true;
                            }
                            var isCombinPicture = !e.IsFirst;
                            // Camera frames always replace the image, and a size change re-lays
                            // out the display through refreshDisplay.
                            if (isCameraMode)
                            {
                                var rtTemp = new CGRect(CGPoint.Empty, imgTemp.Size);
                                if (_rtDisplay.Width != rtTemp.Width || _rtDisplay.Height != rtTemp.Height)
                                {
                                    refreshDisplay(rtTemp, fromModule);
                                }
                                isCombinPicture = false;
                            }

                            if (isCombinPicture)
                            {
                                combinImage(e, imgTemp);
                            }
                            else
                            {
                                imgScreenshotObj = (NSImage)imgTemp.Copy();
                            }
                        }

                        // The image is re-rendered after every frame without forcing the view
                        // update.
                        displayImage(RealRotation, false);
                    }
                    else
                    {
                        Log.Information("AirMirrorWindowController->newScreenshot_CallBack imgTemp Invalid {0}", Device?.Info);
                        throw new Exception("AirMirrorWindowController->newScreenshot_CallBack imgTemp Invalid");
                    }
                    // The stored screenshot is a copy, so the decoded frame is released here.
                    if (imgTemp != null)
                    {
                        imgTemp.DisposeEx();
                    }

                    imgTemp = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "transAirMirrorScreenshot");
            }
            finally
            {
                _isTransScreenshot = false;
                e.Dispose();
            }
        }

        /// <summary>
        /// Stores the display rect and re-lays out when it changes or when refreshWindow forces it;
        /// empty rects are ignored. Passing null to setFirstScreenshotStatus skips its per-frame
        /// checks and first-frame setup, so only the layout step runs.
        /// </summary>
        private void refreshDisplay(CGRect rect, string fromModule, bool refreshWindow = false)
        {
            if (rect.IsEmpty)
            {
                return;
            }
            if (!_rtDisplay.Equals(rect) | refreshWindow)
            {
                _rtDisplay = rect;
                resizeviewOperateTip(false);
                setFirstScreenshotStatus(null, fromModule);
            }
        }

        /// <summary>
        /// Paints a frame onto the cached screenshot in place. Nothing is drawn when the cached
        /// image has an empty size.
        /// </summary>
        private void combinImage(AirMirrorScreenshotArgs e, NSImage image)
        {
            var rtFrom = CGRect.Empty;
            var rtTo = _rtDisplay;
            // The empty attribute dictionary is created once and reused for every draw.
            _imgAttr = _imgAttr ?? new NSDictionary();

            if (!imgScreenshotObj.Size.IsEmpty)
            {
                imgScreenshotObj.LockFocus();
                // In stream mode the whole frame is stretched over the full display rect.
                if (Device.AirMirror.UseStream)
                {
                    rtTo = new CGRect(0, 0, _rtDisplay.Width, _rtDisplay.Height);
                    rtFrom = new CGRect(0, 0, e.DisplayRect.Width, e.DisplayRect.Height);
                }
                else
                {
                    // Otherwise the patch's top-left-origin rectangle is flipped into AppKit's
                    // bottom-left origin. With a display height of 1920, Y 100 and height 200, the
                    // patch is drawn at y 1620.
                    rtTo = new CGRect(e.DisplayRect.X, _rtDisplay.Height - e.DisplayRect.Y - e.DisplayRect.Height,
                                                                    e.DisplayRect.Width, e.DisplayRect.Height);
                    rtFrom = new CGRect(0, 0, e.DisplayRect.Width, e.DisplayRect.Height);
                }
                image.Draw(rtTo, rtFrom, NSCompositingOperation.SourceOver, 1.0f, true, _imgAttr);
                imgScreenshotObj.UnlockFocus();
            }
        }

        /// <summary>
        /// Makes a rotated copy of the screenshot and shows it and/or adds it to the recording.
        /// </summary>
        private void displayImage(ScreenRotationEnum screenRotation, bool refreshImage = false, bool addRecording = true)
        {
            if (imgScreenshotObj == null)
            {
                return;
            }

            NSImage rotateImage = null;
            using (new NSAutoreleasePool())
            {
                // Unknown rotation gives a plain copy at the original size. Other rotations go
                // through getRotateImage, which also applies _screenZoomScale and can return null
                // when drawing fails.
                rotateImage = screenRotation == ScreenRotationEnum.Unknown ? (NSImage)imgScreenshotObj.Copy() : getRotateImage(imgScreenshotObj, screenRotation, "displayImage");

                // The view is updated when no screenshot operation is in progress (or a refresh is
                // forced) and the mirror is activated or the controller is not inline. Otherwise
                // the view gets an image only while it has none, so the image shown during an
                // operation stays.
                if ((!isScreenshotOperate || refreshImage) && (Device.AirMirror.IsActivated || !IsInline))
                {
                    displayImageView.ImageObject = rotateImage;
                }
                else if (displayImageView.ImageObject == null)
                {
                    displayImageView.ImageObject = rotateImage;
                }

                // RefreshScreenshot passes false, so relayouts add no duplicate frames to the
                // recording.
                if (addRecording)
                {
                    addRecordsImage(rotateImage);
                }
            }
        }

        /// <summary>
        /// Returns a new image scaled by _screenZoomScale and rotated. It returns null for null or
        /// empty input, or when drawing throws (logged).
        /// </summary>
        private NSImage getRotateImage(NSImage image, ScreenRotationEnum rotation, string fromModule)
        {
            if (image == null || image.Size.IsEmpty)
            {
                return null;
            }
            NSImage rotateImage = null;
            try
            {
                // The target size is the image size times the zoom scale: 1080x1920 at 0.5 gives
                // 540x960.
                var rtDraw = new CGRect(CGPoint.Empty, new CGSize(image.Size.Width * _screenZoomScale, image.Size.Height * _screenZoomScale)).ToInt();
                if (rotation == ScreenRotationEnum.Unknown)
                {
                    rotateImage = new NSImage(rtDraw.Size);
                    rotateImage.LockFocus();
                    image.DrawInRect(rtDraw, CGRect.Empty, NSCompositingOperation.Copy, 1f);
                    rotateImage.UnlockFocus();
                }
                else
                {
                    // Left is 90 degrees counter-clockwise, Right is -90 and Bottom is 180; any
                    // other value leaves the angle at 0.
                    float rotateAngle = 0;
                    switch (rotation)
                    {
                        case ScreenRotationEnum.Left:
                            rotateAngle = 90;
                            break;
                        case ScreenRotationEnum.Bottom:
                            rotateAngle = -180;
                            break;
                        case ScreenRotationEnum.Right:
                            rotateAngle = -90;
                            break;
                        default: break;
                    }
                    // Rotating the draw rectangle as a path yields the size of the rotated result:
                    // 540x960 turned 90 degrees has 960x540 bounds, which sizes the new canvas.
                    NSAffineTransform transformRotate = new NSAffineTransform();
                    NSBezierPath path = NSBezierPath.FromRect(rtDraw);
                    transformRotate.RotateByDegrees(rotateAngle);
                    path.TransformUsingAffineTransform(transformRotate);
                    transformRotate.Dispose();
                    transformRotate = null;

                    CGRect rtBounds = new CGRect(CGPoint.Empty, path.Bounds.Size);
                    rotateImage = new NSImage(rtBounds.Size);
                    // Centers the unrotated rect on the canvas: X = 480 - 270 = 210 and Y = 270 -
                    // 480 = -210.
                    rtDraw.X = rtBounds.X + rtBounds.Width / 2 - rtDraw.Width / 2;
                    rtDraw.Y = rtBounds.Y + rtBounds.Height / 2 - rtDraw.Height / 2;

                    // Rotates about the canvas centre by translating there, rotating and
                    // translating back. The centred rect then lands rotated and exactly fills the
                    // canvas.
                    transformRotate = new NSAffineTransform();
                    transformRotate.Translate(rtBounds.Width / 2, rtBounds.Height / 2);
                    transformRotate.RotateByDegrees(rotateAngle);
                    transformRotate.Translate(-rtBounds.Width / 2, -rtBounds.Height / 2);

                    rotateImage.LockFocus();
                    transformRotate.Concat();
                    image.DrawInRect(rtDraw, CGRect.Empty, NSCompositingOperation.Copy, 1f);
                    rotateImage.UnlockFocus();

                    transformRotate.Dispose();
                    path.Dispose();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "getRotateImage");
            }
            return rotateImage;
        }

        /// <summary>
        /// Caches the highest backing scale factor over all screens, never below 1; -1 marks it as
        /// not yet computed. The value is kept after the first call, so later screen changes are
        /// not picked up.
        /// </summary>
        private nfloat screenScale()
        {
            if (_screenScale == -1)
            {
                nfloat screenScale = 1;
                if (NSScreen.Screens != null)
                {
                    foreach (NSScreen item in NSScreen.Screens)
                    {
                        if (item.BackingScaleFactor > screenScale)
                        {
                            screenScale = item.BackingScaleFactor;
                        }
                    }
                }
                _screenScale = screenScale;
            }
            return _screenScale;
        }

        /// <summary>
        /// With a screenshot present or a size refresh requested, re-lays out and redisplays
        /// without recording. Otherwise it sizes the window to the stored window size plus the
        /// title bar when not inline; remote support keeps the current frame.
        /// </summary>
        public void RefreshScreenshot(bool refreshSize = false, string fromModule = "")
        {
            Log.Debug("RefreshScreenshot->{0},_isFullScreen={1}", fromModule, _isFullScreen);
            if (imgScreenshotObj != null | refreshSize)
            {
                showviewScreenshot(_rtDisplay, fromModule, true);
                displayImage(RealRotation, true, false);
            }
            else
            {
                var rt = Device.IsRemoteSupport ? View.Frame : new CGRect(View.Frame.Location, new CGSize(_windowSize.Width, _windowSize.Height + (IsInline ? 0 : viewTitle.Frame.Height)));
                setWindowFrame(rt, false, fromModule + ">RefreshScreenshot");
            }
        }

        #region 显示各组件

        /// <summary>
        /// Places the init and fail views at the fixed inline or online size and centres them
        /// vertically: a view height of 600 with a minimum of 400 gives an offset of 100.
        /// </summary>
        private void resizeAllViews()
        {
            var constMin = IsInline ? _inLineSize.Height : _onLineSize.Height;
            var constMax = IsInline ? _inLineSize.Width : _onLineSize.Width;
            var constHeight = IsInline ? constMin : View.Frame.Height;
            var constDifference = constHeight > constMin ? (nfloat)((int)((constHeight - constMin) / 2)) : 0;
            var ptOffset = new CGPoint(0, constDifference);
            var szFull = new CGSize(constMax, constMin);
            viewInit.Frame = new CGRect(ptOffset, szFull).ToInt();
            viewFail.Frame = new CGRect(ptOffset, szFull).ToInt();
            if (CurrentView == viewFail)
            {
                showViewFail(_currError, "resizeAllViews", _currMsgType);
            }
            // The frame is applied again after showViewFail, so the fail view ends at the computed
            // frame.
            viewFail.Frame = new CGRect(ptOffset, szFull).ToInt();
            setWindowFrame(new CGRect(View.Frame.Location, new CGSize(_windowSize.Width, _windowSize.Height + (IsInline ? 0 : viewTitle.Frame.Height))), false, "resizeAllViews");
        }
        /// <summary>
        /// Runs first-frame setup and then lays out the screenshot view. Early returns are inside
        /// the try, so finally always clears the VDS auth wait.
        /// </summary>
        private void setFirstScreenshotStatus(AirMirrorScreenshotArgs e, string fromModule = "")
        {
            try
            {
                fromModule += "->setFirstScreenshotStatus";
                if (Device.AirMirror.IsStopped)
                {
                    Log.Information("setFirstScreenshotStatus->Device.AirMirror.IsStopped:{0},{1}", Device.AirMirror.IsStopped, Device.Info);
                    return;
                }
                if (e != null && e.CurrentConnect != Device.AirMirror.CurrentConnect)
                {
                    Log.Information("setFirstScreenshotStatus->e.CurrentConnect:{0},Device.AirMirror.CurrentConnect:{1},{2}", e.CurrentConnect, Device.AirMirror.CurrentConnect, Device.Info);
                    return;
                }
                if (e != null && e.ImageMode != _displayMode)
                {
                    Log.Information("setFirstScreenshotStatus->e.ImageMode:{0},_displayMode:{1},{2}", e.ImageMode, _displayMode, Device.Info);
                    return;
                }
                // Runs only for a real frame while no base image exists; the start-up block inside
                // runs only if the device was not yet marked running.
                if (imgScreenshotObject == null && e != null)
                {
                    if (!Device.AirMirror.IsRunning)
                    {
                        // Marks the mirror running and resets the connection counter to 0.
                        Device.AirMirror.IsRunning = true;
                        Device.AirMirror.CurrentConnect = 0;
                        // Counts this user's devices whose mirror is running, this one included.
                        // Above the limit (a limit of 0 means no limit) the mirror is stopped and
                        // the fail view is shown.
                        if (_socket.UserDevices.Count(aa => aa.AirMirror.IsRunning) > _socket.User.MaxUseAirMirrorCount && _socket.User.MaxUseAirMirrorCount > 0)
                        {
                            Device.AirMirror.IsStopped = true;
                            if (Device.AirMirror.UseStream)
                            {
                                // The predicate is never true, so this blocks the calling thread
                                // for the full 2000 ms before the failure is shown.
                                SpinWait.SpinUntil(() =>
                                                   {
                                                       return false;
                                                   }
                                                   , 2000);
                            }
                            setViewFail(AirMirrorError.MaxUseAirMirrorCount, fromModule, "", true, 0, AirMsgType.Unknown, true);
                            return;
                        }
                        showNotSupportAndroidQToutch();
                        setToolsButtonState(e);
                        // The mode picks which status is sent and which model key is passed to
                        // TDConnector.Shares.Collect; the VDS branch keeps ScreenShotNormalModel.
                        AirModelKey fid = AirModelKey.ScreenShotNormalModel;
                        if (isRealVdsMode)
                        {
                            sendVDSStat(MCSErrorEnum.RecvImage);
                        }
                        else if (isCameraMode)
                        {
                            setCameraButtonState(true, fromModule);
                            sendCameraStat(MCSErrorEnum.RecvImage);
                            fid = AirModelKey.CameraNormalModel;
                        }
                        else
                        {
                            sendVncStat(MCSErrorEnum.RecvImage);
                            fid = AirModelKey.AirMirrorNormalModel;
                        }
                        TDConnector.Shares.Collect(Device, AirModelKey.AirMirror, fid);
                        if (isRealVncMode)
                        {
                            // The work is queued under a key built from the device ID.
                            ThreadManager.Shares.Add("firstImage." + Device.DeviceID, () =>
                            {
                                Device.AirMirror.SwitchIme(1);

                                Device.AirMirror.TurnOffBrightness();
                            });
                        }
                    }

                    // Builds the base image from this frame; the mode status is set only when the
                    // image is valid.
                    imgScreenshotObject = e.CGImage != null ? new NSImage(e.CGImage, e.DisplayRect.Size) : e.ImageData.ToImage(fromModule);
                    if (imgScreenshotObject.IsValid())
                    {
                        if (isVdsMode)
                        {
                            Device.AirMirror.VDSStatus = VDSResultEnum.RecvImage;
                        }
                        else if (isCameraMode)
                        {
                            Device.AirMirror.CameraStatus = CameraResultEnum.RecvImage;
                        }
                    }
                }
                // Lays out using the current display rect; this is the only step reached when e is
                // null.
                showviewScreenshot(_rtDisplay);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirMirrorWindowController.setFirstScreenshotStatus");
            }
            finally
            {
                setwaitVDSAuth(false);
            }
        }

        /// <summary>
        /// 启动投屏之后，检测Android 10及以上不再支持Toutch远程输入，增加提示
        /// </summary>
        private void showNotSupportAndroidQToutch()
        {
            try
            {
               // The tip shows only when all conditions hold: VNC mode, Android 10 or later, a
               // device that is not rooted, the IsEqualOrLessGarroVik4245 check, and config still
               // allowing the popup for this device.
               if(isVncMode && AirHelper.IsEqualOrGreaterAndroid10x(Device) && !Device.IsRoot && Device.IsEqualOrLessGarroVik4245() && AirConfig.Share.AllowAndroidQPopupDontSupportToutch(Device.DeviceID))
                {

                    this.showAlertPrompt(LocalizationExtensions.LocalString("Common_AndroidQDontSupportToutch_Tip"), LocalizationExtensions.LocalString("Common_NotAgain"), "AndroidQPopupDontSupportToutch", Device.DeviceID);
                  
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "showNotSupportAndroidQToutch");
            }
        }

        /// <summary>
        /// Returns whether the screenshot scaled by screenZoomScale fits the largest centre area:
        /// width within maxShowWidth, height within the maximum height less title, tools bar and
        /// margin. Landscape swaps the sides, and the scaled sizes are truncated to int before
        /// comparing.
        /// </summary>
        private bool checkScreenZoomScale(CGRect rtScreenshot, nfloat screenZoomScale)
        {
            var isModelPortrait = RealRotation == ScreenRotationEnum.Unknown || RealRotation == ScreenRotationEnum.Bottom;
            var viewScreenshotMargin = _isFullScreen ? (nfloat)2 : (nfloat)0;
            var tHeight = viewTools.Frame.Height;
            var titleHeight = _isFullScreen ? 0 : _titleHeight;
            var viewMaxCenterHeight = maxShowHeight * _maxHeightRatio - titleHeight - tHeight - viewScreenshotMargin;
            var viewMaxCenterWidth = maxShowWidth;
            var imageWidth = (nfloat)0;
            var imageHeight = (nfloat)0;
            if (isModelPortrait)
            {
                imageHeight = rtScreenshot.Height * screenZoomScale;
                imageWidth = rtScreenshot.Width * screenZoomScale;
            }
            else
            {
                imageHeight = rtScreenshot.Width * screenZoomScale;
                imageWidth = rtScreenshot.Height * screenZoomScale;
            }

            if (viewMaxCenterWidth < (int)imageWidth || viewMaxCenterHeight < (int)imageHeight)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the zoom scale and frames the window, screenshot view and image view for the
        /// given screenshot rect. Off-main calls are posted asynchronously, and rects under 150 on
        /// either side are ignored.
        /// </summary>
        private void showviewScreenshot(CGRect rtScreenshot, string fromMoudle = "", bool refreshTools = true)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() =>
                {
                    showviewScreenshot(rtScreenshot, fromMoudle, refreshTools);
                });
                return;
            }
            if (rtScreenshot.IsEmpty)
            {
                Log.Information("showviewScreenshot rtScreenshot is empty");
                return;
            }
            if (rtScreenshot.Width < 150 || rtScreenshot.Height < 150)
            {
                Log.Information("showviewScreenshot rtScreenshot is {0}", rtScreenshot);
                return;
            }

            try
            {
                CGRect rtShow = CGRect.Empty;
                var isModelPortrait = RealRotation == ScreenRotationEnum.Unknown || RealRotation == ScreenRotationEnum.Bottom;
                nfloat viewWidth = 0, viewHeight = 0, distanceWidth = 0;
                var viewScreenshotMargin = _isFullScreen ? (nfloat)2 : (nfloat)0;
                var tHeight = viewTools.Frame.Height;
                var titleHeight = _isFullScreen ? 0 : _titleHeight;
                var screenshotHeight = isModelPortrait ? rtScreenshot.Height : rtScreenshot.Width;
                var screenshotWidth = isModelPortrait ? rtScreenshot.Width : rtScreenshot.Height;
                var viewMaxCenterHeight = maxShowHeight * _maxHeightRatio - titleHeight - tHeight - viewScreenshotMargin;
                var viewMaxCenterWidth = maxShowWidth;
                nfloat heightScale = 1, widthScale = 1;
                // When the screenshot is too tall, a controller that is not inline may raise the
                // limit to the main window height less chrome. heightScale drops below 1 only if
                // the screenshot is still too tall.
                if (viewMaxCenterHeight < screenshotHeight)
                {
                    if (!IsInline)
                    {
                        var ics = AppDelegate.Share.MC;
                        if (ics != null && ics.Window != null)
                        {
                            if (viewMaxCenterHeight < ics.Window.Frame.Height - titleHeight - tHeight - viewScreenshotMargin)
                            {
                                viewMaxCenterHeight = ics.Window.Frame.Height - titleHeight - tHeight - viewScreenshotMargin;
                            }
                        }
                    }
                    if (viewMaxCenterHeight < screenshotHeight)
                    {
                        if (screenshotHeight != 0)
                        {
                            heightScale = viewMaxCenterHeight / screenshotHeight;
                        }
                    }
                }

                // Example: a centre area 800 high and 1000 wide with a 1080x2340 portrait shot
                // gives heightScale 800/2340 and widthScale 1000/1080. The smaller one, about
                // 0.342, yields a 369-wide image.
                widthScale = viewMaxCenterWidth < screenshotWidth ? viewMaxCenterWidth / screenshotWidth : 1;
                // In full screen the existing zoom is kept when it is not above the fitting scale,
                // or when checkScreenZoomScale says it still fits. Otherwise, and always in a
                // window, the smaller scale is used, which never exceeds 1.
                if (_isFullScreen)
                {
                    var maxScale = heightScale < widthScale ? heightScale : widthScale;
                    if (_screenZoomScale > maxScale)
                    {
                        if (!checkScreenZoomScale(rtScreenshot, _screenZoomScale))
                        {
                            _screenZoomScale = widthScale < heightScale ? widthScale : heightScale;
                        }
                    }
                }
                else
                {
                    _screenZoomScale = widthScale < heightScale ? widthScale : heightScale;
                }

                // The window size is the scaled image plus toolbar, title and margin, with sides
                // swapped for landscape, then floored.
                if (isModelPortrait)
                {
                    viewWidth = rtScreenshot.Width * _screenZoomScale;
                    viewHeight = rtScreenshot.Height * _screenZoomScale + tHeight + titleHeight + viewScreenshotMargin;
                }
                else
                {
                    viewWidth = rtScreenshot.Height * _screenZoomScale;
                    viewHeight = rtScreenshot.Width * _screenZoomScale + tHeight + titleHeight + viewScreenshotMargin;
                }
                viewWidth = (nfloat)Math.Floor(viewWidth);
                viewHeight = (nfloat)Math.Floor(viewHeight);
                rtShow.Width = viewWidth;
                rtShow.Height = viewHeight;
                // Full screen takes the main screen frame and centres the image horizontally.
                if (_isFullScreen)
                {
                    if (NSScreen.MainScreen != null)
                    {
                        rtShow = NSScreen.MainScreen.Frame;
                    }
                    distanceWidth = (rtShow.Width - viewWidth) / 2;
                }
                setWindowFrame(rtShow, false, fromMoudle + ">showviewscreenshot");

                // On older systems flagged by _isLessOS10x9 the view is shifted up by one point.
                var windowX = _isLessOS10x9 ? 1 : 0;
                var winHeight = _isFullScreen ? rtShow.Height : viewHeight - titleHeight - windowX;
                viewScreenshot.Frame = new CGRect(new CGPoint(distanceWidth, windowX), new CGSize(viewWidth, winHeight));
                var imageHeight = viewHeight - titleHeight - tHeight - viewScreenshotMargin;
                var imageY = viewScreenshotMargin;
                if (_isFullScreen)
                {
                    // In full screen the image is centred vertically above the toolbar; the result
                    // is clamped to at least the margin.
                    imageY = (nfloat)((int)((winHeight - tHeight - imageHeight) / 2));
                }
                if (imageY < viewScreenshotMargin)
                {
                    imageY = viewScreenshotMargin;
                }
                imgScreenshot.Frame = new CGRect(new CGPoint(0, tHeight + imageY), new CGSize(viewWidth, imageHeight));
                if (refreshTools)
                {
                    setViewTools(viewWidth, true);
                }
                BecomeResponder();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "showviewScreenshot");
            }
            finally
            {
                CurrentView = viewScreenshot;
            }
        }
        #endregion

    }
}
