/*
 * Carries one progress or result report from a device's cloud backup adapter: item counts, byte
 * sizes, elapsed time, progress, a callback kind and a JSON object of local contents. Both
 * constructors record the sending adapter and then zero the counters through SetEmpty.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
	public class AirCloudCallbackEventArgs
	{
		public int TotalCount { get; set; }
		public int BackupCount { get; set; }
		public int RealBackupCount { get; set; }
		public int ImageCount { get; set; }
		public int VideoCount { get; set; }
		public long ImageSize { get; set; }
		public long VideoSize { get; set; }
		public long BackupSizes { get; set; }
		public double BackupTimes { get; set; }
		public int Progress { get; set; }
		public AirCloudAdapter Sender { get; set; }
		public AirCloudType CallbackType { get; set; }
		public JObject LocalContents { get; set; }
		public long ImageLTS { get; set; }
		public long VideoLTS { get; set; }
		public int FromType { get; set; }
		public bool IsAuto { get; set; }

		public AirCloudCallbackEventArgs(AirCloudAdapter sender)
		{
			this.Sender = sender;
			SetEmpty();
		}

		public AirCloudCallbackEventArgs(AirCloudAdapter sender, int fromType, bool isAuto)
		{
			this.IsAuto = isAuto;
			this.FromType = fromType;
			this.Sender = sender;
			SetEmpty();
		}

		/// <summary>
		/// set Empty
		/// </summary>
		public void SetEmpty()
		{
			// Resets counts, sizes, progress and ImageLTS to zero, drops LocalContents and sets
			// the kind to Unknow. Sender, FromType, IsAuto and VideoLTS are left alone, which is
			// why the second constructor can assign FromType and IsAuto before calling it.
			TotalCount = 0;
			BackupCount = 0;
			BackupSizes = 0;
			ImageCount = 0;
			VideoCount = 0;
			ImageSize = 0;
			VideoSize = 0;
			BackupTimes = 0;
			Progress = 0;
			RealBackupCount = 0;
			ImageLTS = 0;
			LocalContents = null;
			CallbackType = AirCloudType.Unknow;
		}
	}
}
