using AppKit;
using CoreFoundation;
using Foundation;
using ObjCRuntime;
using System;
using System.Threading;

namespace GarroVik {
	public class PasteboardWatcher : NSObject {

		private AirSocket _airSocket;
		private NSPasteboard _pasteBoard;
		private nint _count;
		Timer _timerPolling;
		private bool state;
		NSTimer timerMonit;
		private Action changed;

		/// <summary>
		/// The pasteboard is only taken when created on the main thread; otherwise _pasteBoard
		/// stays null.
		/// </summary>
		private PasteboardWatcher() {

			if (NSThread.IsMain)
				try {
					_pasteBoard = NSPasteboard.GeneralPasteboard;
					_count = _pasteBoard.ChangeCount;
				} catch (Exception ex) {
					Log.Warning(ex, "实例化出错！");
				}
		}

		/// <summary>
		/// 设计监控时是否暂停
		/// </summary>
		/// <param name="disposed">为false时，stop相当于暂停，后续可以resume</param>
		public void StopMonitor(bool? disposed = new bool?()) {
			// Only an explicit true makes the stop permanent; null or false just removes the timer
			// so ResumeMonitor can start it again.
			bool? nullable = disposed;
			bool flag = true;
			if (nullable.GetValueOrDefault() == flag & nullable.HasValue)
				this.state = true;
			if (this.timerMonit == null)
				return;
			this.timerMonit.Invalidate();
			this.timerMonit.Dispose();
			this.timerMonit = null;
		}

		public void ResumeMonitor() {
			if (this.state)
				return;
			if (!NSThread.IsMain) {
				// The NSTimer must be scheduled on the main run loop, so calls from other threads
				// go back to it.
				InvokeOnMainThread(new Action(ResumeMonitor));
			} else {
				// The current change count is taken first, so changes made while paused are not
				// reported.
				this._count = _pasteBoard.ChangeCount;
				timerMonit = NSTimer.CreateRepeatingScheduledTimer(2.0, a => {
					// Callbacks from a timer that has already been replaced are ignored.
					if (!a.Equals(timerMonit))
						return;
					if (this.timerMonit == null || this.state)
						return;
					if (this._count != _pasteBoard.ChangeCount) {
						this._count = _pasteBoard.ChangeCount;
						// Content being dragged is ignored; text and image data within
						// PasteboardDataSyncMaxLength each raise changed, so one copy can raise it
						// twice.
						try {
							// drag
							if ((_pasteBoard.GetStringForType(AirHelper.DraggingPasteboardKey)).IsNotEmpty())
								return;
							// text
							var str = _pasteBoard.GetStringForType(NSPasteboard.NSStringType.ToString());
							if (str.IsNotEmpty() && str.Length <= (int)AirConfig.Shares.PasteboardDataSyncMaxLength)
								this.changed?.Invoke();
							// tiff
							var data2 = _pasteBoard.GetDataForType(NSPasteboard.NSTiffType.ToString());
							if ((data2 != null) && data2.Length > 0 && data2.Length <= (nuint)AirConfig.Shares.PasteboardDataSyncMaxLength) {
								this.changed?.Invoke();
							}
						} catch (Exception ex) {
							Log.Warning(ex, "获取数据出错！");
						}
					}
				});
				// Also adds the timer for the modal panel mode so checks continue while a modal
				// dialog is showing.
				timerMonit.Run(NSRunLoopMode.ModalPanel);
			}
		}

		public void StartPolling(AirSocket socket) {
			_airSocket = socket;
			_timerPolling = new Timer(timeCB, null, 2000, 2000);
		}

		private void timeCB(Object a) {
			InvokeOnMainThread(new Action(pollPboard));
		}

		public void Stop() {
			if (_timerPolling != null) {
				_timerPolling.Dispose();
			}
		}

		private void pollPboard() {
			if (_pasteBoard != null && _count != _pasteBoard.ChangeCount) {
				_count = _pasteBoard.ChangeCount;
				string pstString = _pasteBoard.GetStringForType(NSPasteboard.NSStringType.ToString());
				Log.Verbose("剪贴板变化，长度：{0}，计数：{1}", pstString?.Length ?? 0, _count);
				if (_airSocket != null && pstString.IsNotEmpty()) {
					ThreadManager.Shares.Start("剪贴板同步", delegate {
						_airSocket.SendClipboardToPhone(pstString);
					}, null);
				}
			}
		}

		public void SaveContentToPasteboard(string strContent) {
			BeginInvokeOnMainThread(delegate {
				if (_pasteBoard == null || !strContent.IsNotEmpty())
					return;
				_pasteBoard.DeclareTypes(new string[] { NSPasteboard.NSStringType.ToString() }, null);
				_pasteBoard.SetStringForType(strContent, NSPasteboard.NSStringType.ToString());
				// The count is updated after writing so the watcher does not treat its own write
				// as a new copy.
				_count = _pasteBoard.ChangeCount;
			});
		}

		private static PasteboardWatcher sharedWatcher;
		private readonly static object objLockWatcher = new object();
		public static PasteboardWatcher ShareWatcher {
			get {
				// The lock makes sure only one instance is created when several threads ask at the
				// same time.
				lock (objLockWatcher) {
					if (sharedWatcher == null) {
						sharedWatcher = new PasteboardWatcher();
					}
				}
				return sharedWatcher;
			}
		}
	}
}
