/*
 * Runs a window whose embedded web page lets the user pick an image, crop it and upload the result
 * as the account's person image. Native code loads ImageCropper.html, answers the page's load
 * events by sending environment data or opening a file picker, and hands the picked file's path
 * and pixel size to the page. When the page sends operation "99" with crop coordinates, the image
 * is redrawn into a JPEG in a cache folder. That file is uploaded on a worker thread to a storage
 * endpoint chosen by a server reply, and the person image record is updated. Results go back to
 * the page through ImageCropper_setCropResult, and every script call is marshalled onto the main
 * thread.
 */
#region

using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebKit;

#endregion

namespace GarroVik
{
    [Register("PersonImageController")]
    public class PersonImageController : NSWindowController
    {

        /// <summary>
        /// Last image path chosen by the user or passed to the constructor; setCropImage falls back
        /// to it when the picker yields no file, and overwrites it when a new file arrives.
        /// </summary>
        private string _strpersonImageFile = string.Empty;

        /// <summary>
        /// Source of the current user's country, account id and image path, and target of the
        /// UserImage callback; only the image-file constructor sets it, so the nib constructors
        /// leave it null.
        /// </summary>
        private AirSocket _socket;

        [Outlet]
        private WebView contactWebView { get; set; }

        /// <summary>
        /// Disposes the web view outlet and clears it, so a second call finds null and does
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (contactWebView != null)
            {
                contactWebView.Dispose();
                contactWebView = null;
            }
        }

        /// <summary>
        /// Set to the cached image path only after the server confirms the updated person image.
        /// </summary>
        public string PersonImageFile { get; set; }

        public PersonImageController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export ("initWithCoder:")]
        public PersonImageController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the window from the "PersonImage" nib and keeps the socket and starting image path
        /// for the later upload and fallback steps.
        /// </summary>
        public PersonImageController(string imageFile, AirSocket socket) : base("PersonImage")
        {
            _socket = socket;

            _strpersonImageFile = imageFile;
            Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {

        }

        #region Override Methods

        //strongly typed window accessor
        public new PersonImage Window
        {
            // The cast throws InvalidCastException if the nib's window is not a PersonImage.
            get { return (PersonImage) base.Window; }
        }

        /// <summary>
        /// Order matters: the page-load and action handlers in initWebView must be attached before
        /// the page starts loading, so web view setup runs last.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            initControls();

            InitControlTitles();

            initWebView();

        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            this.ToCenter();
        }

        private void InitControlTitles()
        {
            // The pool releases native objects created by the title lookup and assignment as soon
            // as the block ends.
            using (new NSAutoreleasePool())
            {
                Window.Title = ResourcesHelper.GetString("Photo_Window_Title");
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Shows a single-file image picker as a sheet on this window; the selected path, or an
        /// empty string on cancel, goes to setCropImage.
        /// </summary>
        private void setCropImageAction()
        {
            var nsp = new NSOpenPanel()
            {
                AllowsMultipleSelection = false,
                AllowsOtherFileTypes = false,
                CanChooseDirectories = false,
                CanCreateDirectories = false,
                CanChooseFiles = true,
                ReleasedWhenClosed = true,
                AnimationBehavior = NSWindowAnimationBehavior.AlertPanel,
                AllowedFileTypes = new[] {"jpg", "bmp", "png", "gif", "jpeg"}
            };

            nsp.BeginSheet(Window, code =>
            {
                var file = string.Empty;

                // Only the OK button yields a path; on cancel file stays empty, so setCropImage
                // reuses the stored image path.
                if (code == (int)NSPanelButtonType.Ok)
                {
                    file = nsp.Url.Path;
                    // A path containing '#', '?' or '\' is copied to the temp folder under a
                    // random 32-hex-digit name with the same extension, e.g. "/pics/a#1.png"
                    // becomes TempFolder + "<guid>.png". The copy is used only if it exists
                    // afterwards; if the copy throws, a warning is logged and the original path is
                    // kept.
                    if (file.IndexOf("#") != -1 || file.IndexOf("?") != -1 || file.IndexOf(@"\") != -1)
                    {
                        try
                        {
                            var tmpFile = Folder.TempFolder + Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(file);
                            File.Copy(file, tmpFile);
                            if (File.Exists(tmpFile))
                            {
                                file = tmpFile;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e, "PersonImage.selectedPersonPhoto");
                        }
                    }

                }

                setCropImage(file);
                // The ShowAlert callback is raised on the shared socket after every sheet, whether
                // the user confirmed or cancelled.
                AirSocket.Shares.OnCallBack(AirMsgType.ShowAlert);
            });
        }

        /// <summary>
        /// Resolves which image to show, then sends its path and pixel size to the page's cropper;
        /// with no usable image nothing is sent.
        /// </summary>
        private void setCropImage(string strImageFile)
        {
           
            NSImage image = null;
            if(string.IsNullOrEmpty(strImageFile))
            {
                strImageFile = _strpersonImageFile;
            } else {
                _strpersonImageFile = strImageFile;
            }

            // The window is closed when no path is available at all, and because image then stays
            // null, no script call follows.
            if (String.IsNullOrEmpty(strImageFile))
            {
                //If person image is null, we should close controller.
                Log.Information("PersonImageControler->PersonImage ImageFile is null");
                Window.Close();
            }

            float width = 0f;
            float height = 0f;
            if (!String.IsNullOrEmpty(strImageFile))
            {
                image = strImageFile.ToImage(false);
                // A file that cannot be loaded as an image leaves image null, so the page is not
                // told about it.
                if (image != null)
                {
                    width = (float) image.Size.Width;
                    height = (float) image.Size.Height;
                }
            }

            if (image != null)
            {
                // For a 400×300 image at "/p/a.png" the page receives
                // {"url":"/p/a.png","height":300.0,"width":400.0}.
                var jobj = new JObject();
                jobj.Add("url", strImageFile);
                jobj.Add("height", height);
                jobj.Add("width", width);

                webContactCallWebScript("ImageCropper_setCropImage", jobj.ToString());
            }
        }

        #endregion

        #region Private Methods

        private void initControls()
        {
            // Stops AppKit from offsetting this window from the position of earlier windows.
            ShouldCascadeWindows = false;
        }

        /// <summary>
        /// Reacts to load events for the "imagecropper" module only, compared without regard to
        /// case. A non-init event sends the language and the web view's current size through
        /// Common_initEnv; an init event opens the file picker. Exceptions are logged and
        /// swallowed.
        /// </summary>
        private void TriggerPageLoaded(PageLoadedEventArgs args)
        {

            try
            {
                if (string.Compare(args.Module, "imagecropper", true) == 0)
                {
                      

                    if (!args.IsInit)
                    {
                        var jobjEnv = new JObject();

                        jobjEnv.Add("lang", AirConfig.Share.CLanguageName);
                        jobjEnv.Add("height", (float)contactWebView.Frame.Height);
                        jobjEnv.Add("width", (float)contactWebView.Frame.Width);
                        webContactCallWebScript("Common_initEnv", jobjEnv.ToString());
                    }
                    else
                    {
                        setCropImageAction();
                    }
                    
                }

            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonImageController.TriggerPageLoaded");
            }
        }

        /// <summary>
        /// Calls the page's PC_API function with two string arguments, the method name and a JSON
        /// string. When called off the main thread it re-posts itself there and returns, which lets
        /// the worker-thread upload report results. An empty method name sends nothing.
        /// </summary>
        private void webContactCallWebScript(string method, string json)
        {
            try
            {
                if (!NSThread.IsMain)
                {
                    BeginInvokeOnMainThread(() => { webContactCallWebScript(method, json); });
                    return;
                }

                if (!string.IsNullOrEmpty(method))
                {
                    ((TBWebView)contactWebView).CallWebScriptMethod("PC_API", new NSObject[]{new NSString(method), new NSString(json)});
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "webContactCallWebScript");
            }
        }
        #endregion
       
        #region IA

        /// <summary>
        /// Crops a region of the image into a new cropWidth × cropHeight bitmap and saves it as a
        /// JPEG in the contact image cache folder. Returns the new file path, or an empty string if
        /// the image is invalid, encoding fails, saving reports an error, or anything throws.
        /// </summary>
        private string cropImage(string imageFile, float x, float y, float width, float height, float cropWidth, float cropHeight)
        {
            var cacheFile = string.Empty;
            try
            {
                using (new NSAutoreleasePool())
                {
                    var image = imageFile.ToImage(false);

                    var newImage = new NSImage(new CGSize(cropWidth, cropHeight));
                    if (image.IsValid())
                    {
                        // The page measures y from the top while AppKit measures from the bottom,
                        // so the source y is flipped. For example, an image 600 high with y=100
                        // and height=200 gives a source rect starting at y=300. This rect is the
                        // region read from the image, and srect is the whole canvas it is scaled
                        // into.
                        CGRect drect = new CGRect((nfloat) x, image.Size.Height - (nfloat) (y + height), (nfloat) width, (nfloat) height);
                        CGRect srect = new CGRect(0, 0, cropWidth, cropHeight);

                        newImage.LockFocus();
                        image.Draw(srect, drect, NSCompositingOperation.SourceOver, 1.0f, true, new NSDictionary());
                        newImage.UnlockFocus();

                        // The drawn image is turned into TIFF data, then into a bitmap
                        // representation, then re-encoded as JPEG with a compression factor of
                        // 0.9.
                        var data = NSData.FromData(newImage.AsTiff());
                    
                        NSError err = null;

                        // A random 32-hex-digit name keeps each crop in its own file, so repeated
                        // crops do not collide.
                        cacheFile = Folder.ContactImageCacheFolder + Guid.NewGuid().ToString("N") + ".jpg";

                        NSBitmapImageRep imageRep = new NSBitmapImageRep(data);
                        NSDictionary imageProps = NSDictionary.FromObjectAndKey(new NSNumber(0.9f), new NSString("NSImageCompressionFactor"));
                        data = imageRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, imageProps);

                        if (data != null)
                        {
                            data.Save(cacheFile, true, out err);
                            // A save error clears the path, so the caller skips the upload.
                            if (err != null)
                            {
                                cacheFile = string.Empty;
                            }
                        } else {
                            cacheFile = string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonImageController.cropImage");
            }

            return cacheFile;
        }

        /// <summary>
        /// Reads the crop values sent by the page and, when a url is present, crops synchronously
        /// and then uploads on a named worker thread.
        /// </summary>
        private void cropImage(JToken args)
        {
            var jobj = args as JObject;

            var x = 0f;
            var y = 0f;
            var width = 0f;
            var height = 0f;
            var cropWidth = 0f;
            var cropHeight = 0f;

            var strImageFile = string.Empty;
            JToken jtoken = null;

            // Each value is read as a string and parsed with the invariant culture, so both 12.5
            // and "12.5" work, and "1,234.5" gives 1234.5 because thousands separators are
            // allowed. A missing or unparsable field stays 0.
            if (jobj.TryGetValue("x", out jtoken))
            {
                float.TryParse(jtoken.ToObject<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out x);
            }

            if (jobj.TryGetValue("y", out jtoken))
            {
                float.TryParse(jtoken.ToObject<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out y);
            }

            if (jobj.TryGetValue("width", out jtoken))
            {
                float.TryParse(jtoken.ToObject<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out width);
            }

            if (jobj.TryGetValue("height", out jtoken))
            {
                float.TryParse(jtoken.ToObject<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out height);
            }

            if (jobj.TryGetValue("cropWidth", out jtoken))
            {
                float.TryParse(jtoken.ToObject<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cropWidth);
            }

            if (jobj.TryGetValue("cropHeight", out jtoken))
            {
                float.TryParse(jtoken.ToObject<string>(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out cropHeight);
            }

            if (jobj.TryGetValue("url", out jtoken))
            {
                strImageFile = jtoken.ToObject<string>();
            }

            // Without a url nothing is cropped; without a resulting file nothing is uploaded.
            if (!string.IsNullOrEmpty(strImageFile))
            {
                var strimgFile = cropImage(strImageFile, x, y, width, height, cropWidth, cropHeight);

                if (!string.IsNullOrEmpty(strimgFile))
                {
                    ThreadManager.Shares.Start("PersonImage.cropImage", (() => { uploadPhotoToServer(strimgFile); }), null);
                }
            }
           
        }

        /// <summary>
        /// Runs on a worker thread. First it requests upload instructions with an encrypted JSON of
        /// country, account id and file name, then it decrypts and parses the reply. "cloud"
        /// selects how the file is posted, "avatar_url" is the image's final address, and "data"
        /// carries the form fields. The multipart post goes to the chosen endpoint, and the outcome
        /// is passed to afterUploadImage or reported to the page as code 0.
        /// </summary>
        private void uploadPhotoToServer(string imageFile)
        {
            try
            {
                var param = string.Empty;
                var strCloud = String.Empty;
                var strToken = String.Empty;
                var strImgUrl = String.Empty;
                var strKey = string.Empty;
                ExecuteResult result = null;

                JObject jobj = new JObject();
                jobj.Add("country", _socket.User.Country);
                jobj.Add("account_id", _socket.User.AccountId);
                jobj.Add("filename", Path.GetFileName(imageFile));
                // Compact formatting keeps the JSON on one line before it is encrypted and placed
                // into the request URL.
                param = jobj.ToString(Newtonsoft.Json.Formatting.None, new JsonConverter[] {});

                param = AirHelper.GetEncryptString(param);
                result = WebHelper.Share.GetString(string.Format(AirSetting.UrlGetUploadPersonIcon, param));
                // If the instruction request fails, the result is only logged and the method
                // returns without calling updateWebContent.
                if (result.NoError)
                {
                    param = AirHelper.GetDecryptString(result.ToString());
                }
                else
                {
                    Log.Information("PersonImageControler->uploadPhotoToServer.GetString -> Code={0},Message={1}", result.ReturnCode, result.Message);
                    return;
                }

                JsonObject json = JsonParser.ParseString(param);
                JsonObject jsondata = null;

                // An unparsable reply is passed on with empty values, so afterUploadImage reports
                // code 0 to the page.
                if (json == null)
                {
                    afterUploadImage(string.Empty, string.Empty, string.Empty);
                    return;
                }
                if (json.ContainsKey("cloud"))
                    strCloud = (json ["cloud"] as JsonString).Value;

                if (json.ContainsKey("avatar_url"))
                    strImgUrl = (json ["avatar_url"] as JsonString).Value;

                if (json.ContainsKey("data"))
                    jsondata = json ["data"] as JsonObject;

                if (jsondata != null)
                {
                    // The same random boundary is used both to build the multipart body and to
                    // post it, so the two must match.
                    var uuid = tbCommon.RandomBoundary();
                    NameValueCollection nav = null;
                    NSData sendData = null;

                    Log.Information("PersonImageControler->uploadPhotoToServer->{0}", strCloud);
                    switch (strCloud)
                    {
                        case "q":   //qiniu

                            if (jsondata.ContainsKey("token"))
                                strToken = (jsondata ["token"] as JsonString).Value;                  
                            
                            // Without a "key" field the object key becomes the file name of
                            // avatar_url, e.g. ".../u/abc.jpg" gives "abc.jpg".
                            if (jsondata.ContainsKey("key"))
                                strKey = (jsondata ["key"] as JsonString).Value;
                            else
                                strKey = Path.GetFileName(strImgUrl);

                            nav = new NameValueCollection();
                            nav.Add("token", strToken);
                            nav.Add("key", strKey);

                            sendData = WebHelper.Share.GetPostDataFromFile(imageFile, nav, uuid);
                            result = WebHelper.Share.PostData(AirSetting.UrlQiniu, sendData, uuid, 20);
                            // Both a transport success and a Success result code are needed before
                            // the response body is checked in afterUploadImage; otherwise the page
                            // gets code 0.
                            if (result.NoError && result.Code == ResultCode.Success)
                            {
                                afterUploadImage(result.ToString(), imageFile, strImgUrl);
                            }
                            else
                            {
                                Log.Information("upload person image -> code ={0}, message = {1}, type ={2}", result.ReturnCode, result.Message, strCloud);
                                updateWebContent(0);
                            }
                            
                            break;
                        case "a":   //aws s3

                            var strUrl = string.Empty;
                            var strAcl = string.Empty;
                            var strXAmzCredential = string.Empty;
                            var strXAmzAlgorithm = string.Empty;
                            var strXAmzDate = string.Empty;
                            var strPolicy = string.Empty;
                            var strXAmzSignature = string.Empty;
                            var strSuccessActionRedirect = string.Empty;

                            if (jsondata.ContainsKey("form_action"))
                                strUrl = (jsondata ["form_action"] as JsonString).Value;
                            if (!strUrl.Contains("https://"))
                                strUrl = "https://" + strUrl;
                            
                            if (jsondata.ContainsKey("key"))
                                strKey = (jsondata ["key"] as JsonString).Value;

                            if (jsondata.ContainsKey("acl"))
                                strAcl = (jsondata ["acl"] as JsonString).Value;
                            
                            if (jsondata.ContainsKey("x_amz_credential"))
                                strXAmzCredential = (jsondata ["x_amz_credential"] as JsonString).Value;
                            
                            if (jsondata.ContainsKey("x_amz_algorithm"))
                                strXAmzAlgorithm = (jsondata ["x_amz_algorithm"] as JsonString).Value;
                            
                            if (jsondata.ContainsKey("x_amz_date"))
                                strXAmzDate = (jsondata ["x_amz_date"] as JsonString).Value;
                            
                            if (jsondata.ContainsKey("policy"))
                                strPolicy = (jsondata ["policy"] as JsonString).Value;
                            
                            if (jsondata.ContainsKey("x_amz_signature"))
                                strXAmzSignature = (jsondata ["x_amz_signature"] as JsonString).Value;
                            
                            if (jsondata.ContainsKey("success_action_redirect"))
                                strSuccessActionRedirect = (jsondata ["success_action_redirect"] as JsonString).Value;

                            // The signed policy fields from the reply become multipart form fields
                            // next to the file, under the header-style names shown.
                            nav = new NameValueCollection();
                            nav.Add("key", strKey);
                            nav.Add("acl", strAcl);
                            nav.Add("X-Amz-Credential", strXAmzCredential);
                            nav.Add("X-Amz-Algorithm", strXAmzAlgorithm);
                            nav.Add("X-Amz-Date", strXAmzDate);
                            nav.Add("Policy", strPolicy);
                            nav.Add("X-Amz-Signature", strXAmzSignature);

                            sendData = WebHelper.Share.GetPostDataFromFile(imageFile, nav, uuid);
                            result = WebHelper.Share.PostData(strUrl, sendData, uuid, (uint) sendData.Length);
                            if (result.NoError && result.Code == ResultCode.Success)
                            {
                                afterUploadImage(result.ToString(), imageFile, strImgUrl);
                            }
                            else
                            {
                                Log.Information("upload person image -> code ={0}, message = {1}, type ={2}", result.ReturnCode, result.Message, strCloud);
                                updateWebContent(0);
                            }
                            
                            break;
                    }
                }


            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonImageController.uploadToServer");
                updateWebContent(0);
            }
        }

        /// <summary>
        /// Decides whether the storage upload succeeded, then registers the new image URL with the
        /// account. A result of exactly "204" (case ignored) counts as success; otherwise the body
        /// must be JSON with both "hash" and "key". The finally block always reports code to the
        /// page, and code reflects only the storage upload, not the account update that follows.
        /// </summary>
        private void afterUploadImage(string result, string imageFile, string imageUrl)
        {
            int code = 0;
            var strParam = string.Empty;
            JsonObject resultObj = null;
            try
            {
                if (!string.IsNullOrEmpty(result))
                {
                    if (string.Compare(result, "204", true) == 0)
                    {
                        //Aws s3
                        code = 1;
                    }
                    else
                    {
                        resultObj = JsonParser.ParseString(result);
                        if (resultObj != null && resultObj.ContainsKey("hash") && resultObj.ContainsKey("key"))
                        {
                            code = 1;
                        }
                    }
                }

                if (code == 1 && !string.IsNullOrEmpty(imageUrl))
                {
                    JObject jobj = new JObject();
                    jobj.Add("account_id", _socket.User.AccountId);
                    jobj.Add("url", imageUrl);
                    strParam = jobj.ToString();

                    // This request is encrypted with the key returned by AirCommon.Get_New_Key
                    // rather than the default one used for the upload instructions.
                    strParam = AirHelper.GetEncryptString(strParam, AirCommon.Get_New_Key);

                    var strResult = WebHelper.Share.GetString(string.Format(AirSetting.UrlUpdatePersonImage, strParam));

                    if (strResult.NoError)
                    {
                        resultObj = JsonParser.ParseString(strResult.ToString());
                        // The account update counts only when the reply has code "1" and a data
                        // object; data.last_updated then names the cached file.
                        if (resultObj != null && resultObj.ContainsKey("code") && (resultObj["code"]).ToString() == "1" && resultObj.ContainsKey("data"))
                        {
                            var last_updated = ((resultObj ["data"] as JsonObject)["last_updated"]).ToString();
                            // With last_updated 42 and image URL ".../abc.jpg", the cropped file
                            // is moved to PersonImageCacheFolder + "42_abc.jpg".
                            var cacheFile = Folder.PersonImageCacheFolder + last_updated + "_" + Path.GetFileName(imageUrl);
                            // The previous person image file is deleted before the new one is
                            // moved into place.
                            _socket.User.PersonImageFile.DeleteFile();
                            try
                            {
                                File.Move(imageFile, cacheFile);
                            }
                            catch
                            {
                                // If the move fails, the cropped file stays where it is and its
                                // existing path is recorded instead.
                                cacheFile = imageFile;
                            }

                            this.PersonImageFile = cacheFile;
                            _socket.User.PersonImageFile = cacheFile;
                            // The new path is stored on both this controller and the socket user
                            // before UserImage is raised, so listeners read the new file.
                            _socket.OnCallBack(AirMsgType.UserImage);
                        }
                    } else {
                        Log.Information("PersonImageControler->afterUploadImage -> GetString -> Code={0},Message={1}", strResult.ReturnCode, strResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "afterUploadImage");
            }
            finally
            {
                updateWebContent(code);
            }
        }

        /// <summary>
        /// Sends {"code":1} on success or {"code":0} on failure to the page's
        /// ImageCropper_setCropResult.
        /// </summary>
        private void updateWebContent(int result)
        {
            var jobj = new JObject();
            jobj.Add("code", result);
            var strCallback = jobj.ToString();

            webContactCallWebScript("ImageCropper_setCropResult", strCallback);
        }

        #endregion

        #region Call Back

        /// <summary>
        /// Hooks the web view's page-load and action events, then loads the bundled
        /// ImageCropper.html.
        /// </summary>
        private void initWebView()
        {
            try
            {
                var webView = (TBWebView)contactWebView;

                // Removing each handler before adding it keeps a repeated call from subscribing
                // the same handler twice.
                webView.TriggerPageLoadedEventHandler -= TriggerPageLoaded;
                webView.TriggerPageLoadedEventHandler += TriggerPageLoaded;

                webView.TriggerActiveHandler -= TriggerPersonalCenterHandler;
                webView.TriggerActiveHandler += TriggerPersonalCenterHandler;

                webView.LoadRequest(ResourcesHelper.GetHtmlResource("ImageCropper.html"));
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonImage.initWebView");
            }
        }

        /// <summary>
        /// Handles actions posted by the page on the main thread: "5" closes the window, "7" opens
        /// the file picker, and "99" crops and then uploads. Any other operation is ignored, and
        /// exceptions are logged rather than passed back to the web view.
        /// </summary>
        private void TriggerPersonalCenterHandler(string operation, JToken args)
        {
            if (!NSThread.IsMain)
            {
                BeginInvokeOnMainThread(() => { TriggerPersonalCenterHandler(operation, args); });
                return;
            }

            try
            {
                switch (operation)
                {
                    case "5": //Close
                        Close();
                        break;
                    
                    case "7": //set crop iamge.
                        setCropImageAction();
                        break;

                    case "99": //C# crop image and upload photo to server.
                        cropImage(args);
                        break;
                    default:
                        break;

            }               
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "PersonImageController.TriggerPersonalCenterHandler");
            }
        }

        #endregion
    }
}
