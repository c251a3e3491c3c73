/*
 * Holds one collector task: the handler to run, its untyped data, and a public retry counter that
 * starts at zero.
 */
using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class AirDataCollectorCommonTask
    {
        public int CurrentRetry;
        public AirDataCollectorTaskHandler Handler;
        public object Data;
        public AirDataCollectorCommonTask(AirDataCollectorTaskHandler handler, object objData)
        {
            Handler = handler;
            Data = objData;
            CurrentRetry = 0;
        }
    }
}
