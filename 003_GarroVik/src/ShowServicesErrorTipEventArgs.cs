/*
 * Carries a single settable JsonObject payload to event handlers.
 */
using System;
using Foundation;

namespace GarroVik {
	public class ShowServicesErrorTipEventArgs : EventArgs {
		private JsonObject jsonObject;

		public JsonObject JsonObject {
			get {
				return jsonObject;
			}
			set {
				jsonObject = value;
			}
		}
	}
}
