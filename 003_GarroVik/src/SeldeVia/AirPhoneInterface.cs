namespace SeldeVia
{
    /// <summary>
    /// Every value here except the Url_Perform_* fields is a const, so the compiler copies it into
    /// each calling assembly. Changing a path therefore takes effect only after those callers are
    /// rebuilt.
    /// </summary>
    public class AirPhoneInterface
    {
        public const string CONST_AVATAR_CHANGE = "/cfunc/avatar_change/";

        public const string CONST_SERVER_INFO_REQUEST = "/cfunc/server_info_request/";

        public const string CONST_SERVER_INFO_RESPONSE = "/cfunc/server_info_response/";

        public const string CONST_LOGIN_SUB_MSG = "/cfunc/login_sub_msg/";

        public const string CONST_LOGOUT_SUB_MSG = "/cfunc/logout_sub_msg/";

        public const string CONST_UPDATE_DEVICE_NAME = "/cfunc/update_device_name/";

        public const string CONST_PASSWORD_CHANGE = "/cfunc/password_change/";

        public const string CONST_KNOCKOUT = "/cfunc/knockout/";

        public const string CONST_BIZ_STATUS_CHANGE_MSG = "/cfunc/biz_status_change_msg/";

        public const string CONST_DATAFLOW = "/cfunc/dataflow/";

        public const string CONST_BIND_STATE_CHANGED = "/bind_state/changed/";

        public const string CONST_TMSG_CONTENT = "/tmsg/content/";

        public const string CONST_EXTERNAL_VIDEO_MEDIA = "content://media/external/video/media";

        public const string CONST_EXTERNAL_IMAGES_MEDIA = "content://media/external/images/media";

        public const string CONST_CLIPBOARD = "/clipboard/";

        public const string CONST_AIRMIRROR_UNSUPPORT = "/cfunc/airmirror_unsupport/";

        public const string CONST_FRIEND_ADDREQ = "/friend/addreq/";

        public const string CONST_FRIEND_ADDRESP = "/friend/addresp/";

        public const string CONST_FRIEND_ADDRET = "/friend/addret/";

        public const string CONST_FRIEND_DELETE = "/friend/delete/";

        /// <summary>
        /// These five fields are mutable statics rather than constants and stay null until assigned
        /// at run time. Callers must not build a request from them before then.
        /// </summary>
        public static string Url_Perform_Gesture_Start;

        public static string Url_Perform_Gesture_Stop;

        public static string Url_Perform_Gesture_Check;

        public static string Url_Perform_Gesture;

        public static string Url_Perform_Action;

        public const string URL_GET_NONROOT_PARAMETER = "/sdctl/airmirror/get_nonroot_parameter/";

        /// <summary>
        /// This shares the screenshot path with the IME and screen-unlock entries below. Only the
        /// subcmd value tells them apart, so editing the shared prefix affects all four.
        /// </summary>
        public const string URL_GET_CHECK_KEY_LAN_TIMESTAMP = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=7";

        /// <summary>
        /// string.Format fills these values in verbatim with no URL encoding. The update-log and
        /// download URLs need encoding before they are passed, or their own '&amp;' and '?' will
        /// split the query.
        /// </summary>
        public const string URL_HAS_INSTALL_PLUGIN = "/sdctl/rc_plugin/check_installed/?version={0}&addon_package_name={1}&url_updatelog={2}&url_download={3}&update_from_url={4}";

        public const string URL_USE_GARROVIK_IME = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=3";

        public const string URL_RECOVER_DEFAULT_IME = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=4";

        public const string URL_SCREEN_LOOK = "/sdctl/comm/screenlock/?cmd={0}";

        public const string URL_GET_SCREENSHOT = "/sdctl/comm/screenshot/?q=70&m=2";

        public const string URL_GET_SCREENSHOT_NEW = "/sdctl/comm/screenshotbyserver/?q=70&m=2";

        public const string URL_GET_STREAM_SCREENSHOT = "/sdctl/webrtc/screenshotbyserver/?q=70&m=2";

        public const string URL_DEBLOCKING_SCREEN = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=1";

        public const string URL_INIT_AIRMIRROR = "/sdctl/airmirror/init_airmirror/";

        public const string URL_START_AIRMIRROR = "/sdctl/airmirror/start_airmirror/";

        public const string URL_START_WEB_AIRMIRROR = "/sdctl/airmirror/start_web_airmirror/";

        /// <summary>
        /// adb and port are sent deliberately empty. The nine arguments map in order from turn
        /// ({0}) to gesture_request ({8}).
        /// </summary>
        public const string URL_START_STREAM = "/sdctl/webrtc/start_webrtc/?adb=&port=&turn={0}&id={1}&pw={2}&device_type={3}&mqtt={4}&mqtt_id={5}&mqtt_pw={6}&mqtt_client_id={7}&gesture_request={8}";

        public const string URL_INIT_CAMERA_STREAM = "/sdctl/webrtc/init_camera/?mqtt_url={0}&mqtt_client={1}&mqtt_username={2}&mqtt_password={3}&turn_url={4}&turn_username={5}&turn_password={6}&device_type={7}&device_id={8}";

        public const string URL_START_VDS_STREAM = "/sdctl/webrtc/init_vds/?mqtt_url={0}&mqtt_client={1}&mqtt_username={2}&mqtt_password={3}&turn_url={4}&turn_username={5}&turn_password={6}&feature_type={7}";

        public const string URL_STOP_WEBRTC = "/sdctl/webrtc/stop_webrtc/";

        public const string URL_STOP_WEB_AIRMIRROR = "/sdctl/airmirror/stop_web_airmirror/";

        public const string URL_SWITCH_IME = "/sdctl/airmirror/switch_ime/?mode={0}";

        public const string URL_STREAMING_SWITCH_IME = "/sdctl/webrtc/switch_ime/?mode={0}";

        public const string URL_PAUSE_WEB_AIRMIRROR = "/sdctl/airmirror/pause_web_airmirror/";

        public const string URL_RESUME_WEB_AIRMIRROR = "/sdctl/airmirror/resume_web_airmirror/";

        public const string URL_GET_SERIAL_NUMBER = "/sdctl/airmirror/get_serial_number/";

        public const string URL_TURN_OFF_BRIGHTNESS = "/sdctl/airmirror/turn_off_brightness/";

        public const string Url_STOP_VDS = "/sdctl/comm/stop_vds/";

        public const string URL_START_VDS = "/sdctl/comm/start_vds/";

        public const string URL_PAUSE_VDS = "/sdctl/comm/pause_vds/?state={0}";

        public const string URL_PAUSE_STREAM_VDS = "/sdctl/webrtc/pause_streaming/?pause_state={0}&mode={1}";

        public const string URL_SET_VDS_QUALITY = "/sdctl/comm/set_vds_quality/?sendquality={0}";

        public const string URL_SET_CAMERA_QUALITY = "/sdctl/camera/setquality/?quality={0}";

        public const string URL_VDS_SAVE_PIC = "/sdctl/comm/vds_save_pic/?q=100&m=1&time={0}&saveType={1}";

        public const string URL_VDS_STREAM_SAVE_PIC = "/sdctl/webrtc/save_pic/?q=100&m=1&time={0}&saveType={1}";

        public const string URL_INIT_VDS = "/sdctl/comm/init_vds/";

        public const string URL_AUDIO_ENABLE = "/sdctl/webrtc/enable_audio/?audio_enable={0}&mode={1}";

        public const string URL_ROTATE_CONFIG = "/sdctl/webrtc/rotate_config/";

        public const string URL_AUTO_SYNC_CLIP = "/sdctl/clipboard/auto_sync_config/?enable={0}";

        public const string URL_SYNC_CLIP_MODE = "/sdctl/clipboard/clipnoard_channel_mode/?mode={0}";

        public const string URL_PING = "/sdctl/comm/ping/";

        /// <summary>
        /// The placeholders are not in positional order: {6} (type) comes first in the string but
        /// is the last argument. A Format call needs all seven arguments, ordered key, dn, ts, sn,
        /// app_ver, version, type.
        /// </summary>
        public const string URL_CHECKLOGIN = "/sdctl/comm/checklogin/?keeplogin=0&type={6}&key={0}&dn={1}&ts={2}&sn={3}&app_ver={4}&version={5}";

        public const string URL_QUERY_MORE_LAN = "/sdctl/request/";

        /// <summary>
        /// This is only the params fragment, with no path. In the LAN form the request path carries
        /// no query, whereas the WAN form embeds params in the query string.
        /// </summary>
        public const string URL_QUERY_JSONPARAM = "params={0}";

        public const string URL_QUERY_MORE_WAN = "/sdctl/request/?params={0}";

        public const string URL_REQUESTMANY_LAN = "/sdctl/requestmany/";

        public const string URL_REQUESTMANY_WAN = "/sdctl/requestmany/?params={0}";

        public const string URL_CHECKPERMISSION = "/sdctl/comm/checkpermission/?type={0}";

        public const string URL_GET_CONTACTSTATE = "/sdctl/contacts/contactstate/?from=1";

        public const string URL_GET_CONTACT_ALL = "/sdctl/contactsv2/all/";

        /// <summary>
        /// {1} fills both 7bb and token. Each marker such as token_end or mid_end follows its value
        /// with no separator, so a value that already ends in those letters would look ambiguous.
        /// Seven arguments, {0} to {6}, are required.
        /// </summary>
        public const string URL_GET_CONTACT_PICTURE = "/sdctl/contactsv2/photo/one/{0}?7bb={1}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0";

        /// <summary>
        /// Here {0} fills both 7bb and token, and the number comes last as {6}. The argument order
        /// therefore differs from the contactsv2 form above.
        /// </summary>
        public const string URL_GET_CONTACT_PICTURE2 = "/sdctl/contacts/image/bynumber/?&7bb={0}&token={0}token_end&matchid={1}mid_end&dfurl={2}dfurl_end&dsurl={3}dsurl_end&dsport={4}dsport_end&bitdata=1&d={5}&after=0&rtype=0&number={6}";

        public const string URL_Get_Contact_Picture_Lan = "/sdctl/contactsv2/photo/one/";

        /// <summary>
        /// Search keywords and names are inserted raw. Spaces, '&amp;' or non-ASCII text must be
        /// URL-encoded by the caller.
        /// </summary>
        public const string URL_SEARCH_SMS_BY_CONTENT = "/sdctl/sms/search/?kw={0}";

        public const string URL_SEARCH_SMS_BY_NAME = "/sdctl/sms/search/thread_by_name/?name={0}";

        /// <summary>
        /// This resolves to the same path as URL_DELETE_MESSAGE. Because the two are separate
        /// constants, editing one does not change the other.
        /// </summary>
        public const string URL_DEL_SMS_SINGLE = "/sdctl/sms/del/single/{0}";

        public const string URL_GET_SMSGROUP = "/sdctl/sms/threadlist/?pcount={0}&time={1}";

        /// <summary>
        /// Four arguments are needed: the thread id goes in the path as {0}, then pcount, time and
        /// order in the query.
        /// </summary>
        public const string URL_GET_SMS = "/sdctl/sms/thread/{0}?pcount={1}&time={2}&order={3}&mode=0&sid=0";

        public const string URL_GET_SMS_SID = "/sdctl/sms/neighbors/?sid={0}&tid={1}&count={2}&des=1";

        public const string URL_GET_SMS_OVERVIEW = "/sdctl/sms/overview/";

        public const string URL_CLEAR_UNREAD_GROUP = "/sdctl/sms/thread/readed/{0}";

        public const string URL_CLEAR_UNREAD_MESSAGE = "/sdctl/sms/readed/{0}";

        public const string URL_DELETE_GROUP = "/sdctl/sms/del/thread/{0}";

        public const string URL_DELETE_MESSAGE = "/sdctl/sms/del/single/{0}";

        public const string URL_DELETE_MESSAGE_LIST = "/sdctl/sms/del/singlelist/?ids={0}";

        public const string URL_GET_SMSGROUP_FROM_PHONE = "/sdctl/sms/query/thread_id/?number={0}";

        /// <summary>
        /// Both the JSON params and the number/content form target the same endpoint. Message
        /// content must be URL-encoded.
        /// </summary>
        public const string URL_SEND_SINGLE_SMS = "/sdctl/sms/send/single/?params={0}";

        public const string URL_SEND_SINGLE_SMS_NUMBER = "/sdctl/sms/send/single/?number={0}&content={1}&threadId={2}";

        public const string URL_CALL_PHOTO = "/sdctl/contacts/image/bynumber/?number={0}&7bb={1}";

        public const string URL_CALL_GET_CALLLOG = "/sdctl/calllog/?type={0}&offset={1}&pcount={2}";

        public const string URL_CALL_DELETE_CALLLOG = "/sdctl/calllog/delete/{0}";

        public const string URL_CALL_ANSWER_CALL = "/sdctl/calllog/answercall/";

        public const string URL_CALL_END_CALL = "/sdctl/calllog/endcall/";

        public const string URL_CALL_MUTE_CALL = "/sdctl/calllog/mute/";

        public const string URL_GET_CALLSTATE = "/sdctl/comm/callstate/";

        public const string URL_CALL_CALLOUT = "/sdctl/calllog/callout/";

        /// <summary>
        /// This is the same path as URL_NOTIFY_GET_BLACKLIST, and each constant must be kept in
        /// step separately.
        /// </summary>
        public const string URL_GET_NOTIFY_BACKLIST = "/sdctl/comm/notification/backlist/";

        public const string URL_NOTIFY_ACTION_SINGLE = "/sdctl/notification/action/single/?apkid={0}&nid={1}&action={2}";

        public const string URL_NOTIFY_BLACKLIST_ADD = "/sdctl/notification/blacklist/add/?apkid={0}";

        public const string URL_NOTIFY_BLACKLIST_REMOVE = "/sdctl/notification/blacklist/remove/?apkid={0}";

        public const string URL_NOTIFY_CLEAR_ALL = "/sdctl/notification/clear/all/";

        public const string URL_NOTIFY_CLEAR_SINGLE = "/sdctl/notification/clear/single/?apkid={0}&nid={1}&chatid={2}&sbn_key={3}";

        public const string URL_NOTIFY_CLICK_SINGLE = "/sdctl/notification/click/single/?apkid={0}&nid={1}";

        public const string URL_NOTIFY_GET_REPLY_ICON = "/sdctl/notification/getreplyicon/?chatid={0}";

        public const string URL_NOTIFY_GET_BLACKLIST = "/sdctl/comm/notification/backlist/";

        /// <summary>
        /// reply_msg and title are free user text and must be URL-encoded before formatting.
        /// </summary>
        public const string URL_NOTIFY_QUICK_REPLY = "/sdctl/notification/reply/?apkid={0}&nid={1}&reply_msg={2}&title={3}&chatid={4}&sbn_key={5}";

        public const string URL_AIRCLOUD_ASK_UTS = "/sdctl/cloud/ask_uts/?pc_app_ver={0}";

        public const string URL_AIRCLOUD_ASK_LIST = "/sdctl/cloud/ask_list/?last_time_stamp={0}&pc_id={1}&video_lts={2}&pc_app_ver={3}";

        public const string URL_AIRCLOUD_ASK_FILE = "/sdctl/cloud/ask_file/?path={0}&pc_app_ver={1}&7bb={2}";

        public const string URL_AIRCLOUD_FILE_STATUS = "/sdctl/cloud/file_status/?path={0}&progress={1}&total={2}";

        public const string URL_AIRCLOUD_CONNECT_STATUS = "/sdctl/cloud/connect_status/?islocal={0}";

        public const string URL_AIRCLOUD_CANCEL = "/sdctl/cloud/cancel/";

        public const string URL_AIRCLOUD_BACKUP_STATUS = "/sdctl/cloud/request_update_lts/?backup_status={0}";

        public const string URL_SEND_AIRCLOUD_HEARTBEAT = "/sdctl/cloud/heartbeat/";

        public const string URL_CLIPBOARD_SET = "/sdctl/comm/clipboard/set";

        public const string URL_CLIPBOARD_GET = "/sdctl/comm/clipboard/get";

        public const string URL_GET_IMECONFIG = "/sdctl/airime/get_imeconfig/";

        public const string URL_DOWNLOAD_INSTALL = "/sdctl/comm/download/file/?url={0}&filename={1}&type=3";

        public const string URL_FEEDBACK_SENDLOG = "/sdctl/feedback/sendlog/?feedback_id={0}";

        public const string URL_File_V21_Query_Uri = "/sdctl/file_v21/query_uri?cur_path={0}";

        /// <summary>
        /// Entries ending in a bare '?' expect the caller to append the full query string. Without
        /// one, the request has an empty query.
        /// </summary>
        public const string URL_File_Video_Thumbnail = "/sdctl/media/video/art/{0}?";

        public const string URL_File_V21_Thumbnail = "/sdctl/file_v21/queryicon?";

        public const string URL_Query_File = "/sdctl/file_v21/query_file?file={0}&cur_path={1}";

        public const string URL_File_Thumbnail = "/sdctl/file/queryicon?";

        public const string URL_File_V21_Query = "/sdctl/file_v21/query?cur_path={0}&uri={1}&child_uri={2}&des=1";

        public const string URL_File_Query = "/sdctl/file/query?cur_path={0}&des=1";

        public const string URL_File_Overview = "/sdctl/device/overview/";

        public const string URL_File_V21_Export = "/sdctl/file_v21/export?";

        public const string URL_File_Export = "/sdctl/file/export?";

        /// <summary>
        /// The directory, uri and child_uri are three separate arguments. Pass empty strings rather
        /// than omitting them, or Format throws.
        /// </summary>
        public const string URL_File_Dir_Upload_State = "/sdctl/query/storageinfo/dir_upload_states/?d={0}&uri={1}&child_uri={2}";

        public const string URL_File_Upload_Dir = "/sdctl/comm/upload/dir?";

        public const string URL_File_V21_CreateDir = "/sdctl/file_v21/createdir?cur_path={0}&newdir={1}&uri={2}&child_uri={3}&des=1";

        public const string URL_File_CreateDir = "/sdctl/file/createdir?cur_path={0}&newdir={1}&des=1";

        public const string URL_File_V21_Delete = "/sdctl/file_v21/delete?";

        public const string URL_File_Delete = "/sdctl/file/delete?";

        /// <summary>
        /// The V21 and legacy rename templates differ only in their path, and both take the same
        /// six arguments in the same order.
        /// </summary>
        public const string URL_File_V21_Rename = "/sdctl/file_v21/rename?cur_path={0}&obj={1}&newname={2}&type={3}&uri={4}&child_uri={5}&saveas=2&des=1";

        public const string URL_File_Rename = "/sdctl/file/rename?cur_path={0}&obj={1}&newname={2}&type={3}&uri={4}&child_uri={5}&saveas=2&des=1";

        /// <summary>
        /// Nine arguments run from spath ({0}) to delsource ({8}). The files and dirs lists are
        /// packed into single query values, so their separators must survive URL encoding.
        /// </summary>
        public const string URL_File_V21_Moveto = "/sdctl/file_v21/moveto?spath={0}&dpath={1}&files={2}&dirs={3}&uris={4}&child_uris={5}&duri={6}&dchild_uri={7}&delsource={8}";

        public const string URL_File_Moveto = "/sdctl/file/moveto?spath={0}&dpath={1}&files={2}&dirs={3}&uris={4}&child_uris={5}&duri={6}&dchild_uri={7}&delsource={8}";

        public const string URL_File_Media_Image_Set_Orientation_V2 = "/sdctl/media/image/set_orientation_v2/";

        public const string URL_EDIT_BY_PATCH = "/sdctl/file/edit/";

        public const string URL_Camera_Start = "/sdctl/camera/start/";

        public const string URL_Camera_Frame2 = "/sdctl/camera/frame2/?url={0}&t=100";

        public const string URL_Camera_Stop = "/sdctl/camera/stop/";

        public const string URL_Camera_Pause = "/sdctl/camera/pause/";

        public const string URL_Camera_Switch = "/sdctl/camera/switch/";

        public const string URL_Camera_Take_Pic = "/sdctl/camera/take_pic/?rotation={0}&saveType=0&dd={1}";

        /// <summary>
        /// {1} sits directly after the flag value with no separator. Any extra parameter passed
        /// there must bring its own leading '&amp;', and an empty string adds nothing.
        /// </summary>
        public const string URL_Camera_Flash = "/sdctl/camera/flash/?isFlashOpen={0}{1}";

        public const string URL_Camera_Frame = "/sdctl/camera/frame/";

        public const string URL_CAMERA_STREAMING_TAKE_PIC = "/sdctl/webrtc/take_pic/?q=100&m=1&time={0}&saveType=2";

        public const string URL_CAMERA_STREAM_SWITCH = "/sdctl/webrtc/switch_camera/";

        public const string URL_CAMERA_STREAM_OPEN_FLASH = "/sdctl/webrtc/open_camera_flash/?open_flash={0}";

        /// <summary>
        /// All members are static or const, so an instance carries no state.
        /// </summary>
        public AirPhoneInterface()
        {
        }
    }
}
