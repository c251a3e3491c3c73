/*
 * Declares the callback delegate and status codes for asynchronous secure HTTP results; kUnknow is
 * -1, kFinishedloadingSuccess is 0, and later members count up from 1.
 */
using System.Collections.Concurrent;
using System.Timers;
using System.Security.Cryptography.X509Certificates;

using Foundation;
using AppKit;
using ObjCRuntime;

namespace GarroVik{
	// SSL服务器信息回调处理
	public delegate void HttpSSLHandlerDelegate(HttpSSLEventArgs args);

	// 安全连接HTTP异步处理结果
	public enum HttpSSLStatus{
		kUnknow=-1,							//未知错误
		kFinishedloadingSuccess=0,			//连接成功
		kReceivingData,						//接收数据中
		kReceivingResponse,					//接收应答中
		kFailedWithError,					//连接失败
	}
}
