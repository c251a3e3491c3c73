using System;
namespace GarroVik
{
	/// <summary>
	/// A queued collector job together with the number of times it has been retried.
	/// </summary>
	class AirDataCollectorCommonTask
	{
		/// <summary>
		/// The handler.
		/// </summary>
		public AirDataCollectorTaskHandler Handler;

		/// <summary>
		/// The data.
		/// </summary>
		public Object Data;

		/// <summary>
		/// The current retry.
		/// </summary>
		public int CurrentRetry;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:GarroVik.AirDataCollectorCommonTask"/> class.
		/// </summary>
		/// <param name="handler">Handler.</param>
		/// <param name="objData">Object data.</param>
		public AirDataCollectorCommonTask(AirDataCollectorTaskHandler handler, Object objData)
		{
			Handler = handler;
			Data = objData;
			// Retries are counted from zero for a new task.
			CurrentRetry = 0;
		}
	}
}
