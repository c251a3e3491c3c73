/*
 * Holds the request templates for talking to the phone as public static strings that callers fill
 * with string.Format. Most are paths under /sdctl/ that are passed to the socket layer.
 * URL_HTTP_CHECKLOGIN and URL_AIRCLOUD_ASK_FILE are full http URLs with host and port
 * placeholders. The fields are not readonly, so any code can reassign them.
 */
using AirServer;
using SuperSocket.ClientEngine;
using Newtonsoft.Json.Linq;

namespace GarroVik 
{
    public static class AirPhoneInterface
    {
		/// <summary>
		/// Several screenshot paths share one endpoint and differ only in their m, subcmd or ctl
		/// values.
		/// </summary>
		public static string URL_GET_CHECK_KEY_LAN_TIMESTAMP = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=7";

		public static string URL_START_VNC_SERVER = "/sdctl/comm/screenshot/?q=70&m=2&ctl=1";
		
		public static string URL_CHECK_VNC_SERVER = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=2";

		public static string URL_END_VNC_SERVER = "/sdctl/comm/screenshot/?q=70&m=2&ctl=0";
		
		public static string URL_HAS_ROOT = "/sdctl/comm/has_root/";
		
		/// <summary>
		/// The five placeholders are filled in order and carry no encoding of their own.
		/// </summary>
		public static string URL_HAS_INSTALL_PLUGIN =  "/sdctl/rc_plugin/check_installed/?version={0}&addon_package_name={1}&url_updatelog={2}&url_download={3}&update_from_url={4}";
		
		public static string URL_USE_GARROVIK_IME = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=3";
		
		public static string URL_RECOVER_DEFAULT_IME = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=4";

		public static string URL_SCREEN_LOOK = "/sdctl/comm/screenlock/?cmd={0}";

		public static string URL_GET_SCREENSHOT = "/sdctl/comm/screenshot/?q=70&m=2";

		public static string URL_DEBLOCKING_SCREEN = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=1";

		public static string URL_HAS_SUPPORT_VNC = "/sdctl/comm/screenshot/?q=70&m=0&subcmd=8";
		
		public static string URL_INIT_AIRMIRROR = "/sdctl/airmirror/init_airmirror/";
		
		public static string URL_START_AIRMIRROR = "/sdctl/airmirror/start_airmirror/";

		public static string URL_START_WEB_AIRMIRROR = "/sdctl/airmirror/start_web_airmirror/";

		public static string URL_STOP_WEB_AIRMIRROR = "/sdctl/airmirror/stop_web_airmirror/";
		
		public static string URL_SWITCH_IME = "/sdctl/airmirror/switch_ime/?mode={0}";

		public static string URL_PAUSE_WEB_AIRMIRROR = "/sdctl/airmirror/pause_web_airmirror/";

		public static string URL_RESUME_WEB_AIRMIRROR = "/sdctl/airmirror/resume_web_airmirror/";

		public static string URL_GET_SERIAL_NUMBER =  "/sdctl/airmirror/get_serial_number/";

		public static string URL_TURN_OFF_BRIGHTNESS =  "/sdctl/airmirror/turn_off_brightness/";

		public static string URL_PING = "/sdctl/comm/ping/";

		public static string URL_CHECKLOGIN = "/sdctl/comm/checklogin/?keeplogin=0&type=3&key={0}&dn={1}&ts={2}";

		/// <summary>
		/// This is the same query as URL_CHECKLOGIN with host and port added as {0} and {1}, which
		/// shifts key, dn and ts to {2} through {4}.
		/// </summary>
		public static string URL_HTTP_CHECKLOGIN = "http://{0}:{1}/sdctl/comm/checklogin/?keeplogin=0&type=3&key={2}&dn={3}&ts={4}";

		/// <summary>
		/// The LAN form keeps the parameters apart as the URL_QUERY_JSONPARAM fragment, while the
		/// WAN form embeds them in the query string.
		/// </summary>
		public static string URL_QUERY_MORE_LAN = "/sdctl/request/";

		public static string URL_QUERY_JSONPARAM = "params={0}";

		public static string URL_QUERY_MORE_WAN =  "/sdctl/request/?params={0}";
		
		public static string URL_GET_CONTACTSTATE = "/sdctl/contacts/contactstate/?from=1";
		
   		public static string URL_GET_CONTACT_ALL = "/sdctl/contactsv2/all/";

    	/// <summary>
    	/// {1} appears twice, so one value fills both 7bb and token. Each value is followed by a
    	/// literal marker such as token_end or mid_end.
    	/// </summary>
    	public static string URL_GET_CONTACT_PICTURE = "/sdctl/contactsv2/photo/one/{0}?7bb={1}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0";

		public static string URL_GET_CONTACT_PICTURE2 = "/sdctl/contacts/image/bynumber/?number={0}&7bb={1}&token={1}token_end&matchid={2}mid_end&dfurl={3}dfurl_end&dsurl={4}dsurl_end&dsport={5}dsport_end&bitdata=1&d={6}&after=0&rtype=0";

    	public static string URL_SEARCH_SMS_BY_CONTENT = "/sdctl/sms/search/?kw={0}";

		public static string URL_SEARCH_SMS_BY_NAME = "/sdctl/sms/search/thread_by_name/?name={0}";

    	/// <summary>
    	/// This holds the same path as URL_DELETE_MESSAGE.
    	/// </summary>
    	public static string URL_DEL_SMS_SINGLE = "/sdctl/sms/del/single/{0}";

    	public static string URL_GET_SMSGROUP = "/sdctl/sms/threadlist/?pcount={0}&time={1}";
    	
    	/// <summary>
    	/// Takes the thread id, page count, time and order, in that order; mode and sid are fixed
    	/// at 0.
    	/// </summary>
    	public static string URL_GET_SMS = "/sdctl/sms/thread/{0}?pcount={1}&time={2}&order={3}&mode=0&sid=0";

		public static string URL_GET_SMS_SID = "/sdctl/sms/neighbors/?sid={0}&tid={1}&count={2}&des=1";

		public static string URL_GET_SMS_OVERVIEW = "/sdctl/sms/overview/";
		
		public static string URL_CLEAR_UNREAD_GROUP = "/sdctl/sms/thread/readed/{0}";
		
		public static string URL_CLEAR_UNREAD_MESSAGE = "/sdctl/sms/readed/{0}";

		public static string URL_DELETE_GROUP = "/sdctl/sms/del/thread/{0}";
		
		public static string URL_DELETE_MESSAGE = "/sdctl/sms/del/single/{0}";

		public static string URL_DELETE_MESSAGE_LIST = "/sdctl/sms/del/singlelist/?ids={0}";

		public static string URL_GET_SMSGROUP_FROM_PHONE = "/sdctl/sms/query/thread_id/?number={0}";

		public static string URL_SEND_SINGLE_SMS = "/sdctl/sms/send/single/?params={0}";

		public static string URL_SEND_SINGLE_SMS_NUMBER = "/sdctl/sms/send/single/?number={0}&content={1}&threadId={2}";

		/// <summary>
		/// Takes type, offset and page count in that order.
		/// </summary>
		public static string URL_CALL_GET_CALLLOG = "/sdctl/calllog/?type={0}&offset={1}&pcount={2}";
		
    	public static string URL_CALL_DELETE_CALLLOG = "/sdctl/calllog/delete/{0}";

		public static string URL_CALL_ANSWER_CALL = "/sdctl/calllog/answercall/";

		public static string URL_CALL_END_CALL = "/sdctl/calllog/endcall/";

		public static string URL_CALL_MUTE_CALL = "/sdctl/calllog/mute/";

    	public static string URL_GET_CALLSTATE = "/sdctl/comm/callstate/";

		public static string URL_GET_NOTIFY_BACKLIST = "/sdctl/comm/notification/backlist/";

		public static string URL_NOTIFY_ACTION_SINGLE = "/sdctl/notification/action/single/?apkid={0}&nid={1}&action={2}";

		public static string URL_NOTIFY_BLACKLIST_ADD = "/sdctl/notification/blacklist/add/?apkid={0}";

		public static string URL_NOTIFY_BLACKLIST_REMOVE = "/sdctl/notification/blacklist/remove/?apkid={0}";

		public static string URL_NOTIFY_CLEAR_ALL = "/sdctl/notification/clear/all/";

		public static string URL_NOTIFY_CLEAR_SINGLE = "/sdctl/notification/clear/single/?apkid={0}&nid={1}&chatid={2}&sbn_key={3}";

		public static string URL_NOTIFY_CLICK_SINGLE = "/sdctl/notification/click/single/?apkid={0}&nid={1}";

		public static string URL_NOTIFY_GET_REPLY_ICON = "/sdctl/notification/getreplyicon/?chatid={0}";

		/// <summary>
		/// This holds the same path as URL_GET_NOTIFY_BACKLIST.
		/// </summary>
		public static string URL_NOTIFY_GET_BLACKLIST = "/sdctl/comm/notification/backlist/";

		public static string URL_NOTIFY_QUICK_REPLY = "/sdctl/notification/reply/?apkid={0}&nid={1}&reply_msg={2}&title={3}&chatid={4}&sbn_key={5}";

		/// <summary>
		/// AirCloud calls this only when it has no stored UTS, and reads the timestamp field from
		/// the reply.
		/// </summary>
		public static string URL_AIRCLOUD_ASK_UTS = "/sdctl/cloud/ask_uts/";

		/// <summary>
		/// AirCloud passes this through string.Format with no arguments, which works because the
		/// template has no placeholders.
		/// </summary>
		public static string URL_AIRCLOUD_REQUEST_UPDATE_LTS = "/sdctl/cloud/request_update_lts/";

		/// <summary>
		/// {0} is the LTS from Contents.json, or 0 when none is stored, and {1} is the device ID.
		/// </summary>
		public static string URL_AIRCLOUD_ASK_LIST = "/sdctl/cloud/ask_list/?last_time_stamp={0}&pc_id={1}";

		/// <summary>
		/// AirCloud fetches this directly with NSUrlConnection rather than through the socket, so
		/// it needs the device's IP and port; the path is URL-encoded first.
		/// </summary>
		public static string URL_AIRCLOUD_ASK_FILE = "http://{0}:{1}/sdctl/cloud/ask_file/?path={2}";

		/// <summary>
		/// Takes the URL-encoded path, then Progress and Total as they stand when the status is
		/// sent.
		/// </summary>
		public static string URL_AIRCLOUD_FILE_STATUS = "/sdctl/cloud/file_status/?path={0}&progress={1}&total={2}";

		/// <summary>
		/// Takes 1 when the device is on the LAN and 0 otherwise.
		/// </summary>
		public static string URL_AIRCLOUD_CONNECT_STATUS = "/sdctl/cloud/connect_status/?islocal={0}";

		/// <summary>
		/// Neither clipboard path has placeholders.
		/// </summary>
		public static string URL_CLIPBOARD_SET = "/sdctl/comm/clipboard/set";

		public static string URL_CLIPBOARD_GET = "/sdctl/comm/clipboard/get";
    }
}
