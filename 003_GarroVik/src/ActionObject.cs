/*
 * Holds a key and text pair plus a flag for whether the action came from the phone; the
 * two-argument constructor always sets that flag to false.
 */
namespace GarroVik
{
    public class ActionObject
    {
        public string Key
        {
            get;
            set;
        }
        public string Text
        {
            get;
            set;
        }
        public bool FromPhone
        {
            get;
            set;
        }
        public ActionObject(string key, string text)
        {
            Key = key;
            Text = text;
            FromPhone = false;
        }
        public ActionObject(string key, string text, bool fromPhone)
        {
            Key = key;
            Text = text;
            FromPhone = fromPhone;
        }
    }
}
