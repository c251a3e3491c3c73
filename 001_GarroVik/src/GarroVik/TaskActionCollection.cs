namespace GarroVik
{
	/// <summary>
	/// The uploads of one device since its queue last ran empty, for the "current/total" progress
	/// of the device's row.
	/// </summary>
	public class TaskActionCollection
	{
		public int TotalCount { get; set; }

		public int CompletedTaskCount { get; set; }

		public bool HasFailure { get; set; }

		/// <summary>
		/// Every upload has come to an end (done or failed).
		/// </summary>
		public bool IsFinished { get; set; }
	}
}
