/*
 * Holds one configuration entry as public fields: a URL, two integers, two icon URL and local-path
 * pairs, a URL parameter and a creation time.
 */
namespace GarroVik
{
    public class AirStoreConfig
    {

        public string URL;
        public int OpenType;
        public int Position;
        public string DefaultIconUrl;
        public string DefaultIconLocalPath;
        public string CheckIconUrl;
        public string CheckIconLocalPath;
        public string UrlParam;
        public string CreateTime;

        /// <summary>
        /// Sets every string field to empty instead of null and OpenType to 1, while Position keeps
        /// its default of 0.
        /// </summary>
        public AirStoreConfig()
        {
            URL = string.Empty;
            OpenType = 1;
            DefaultIconUrl = string.Empty;
            DefaultIconLocalPath = string.Empty;
            CheckIconUrl = string.Empty;
            CheckIconLocalPath = string.Empty;
            UrlParam = string.Empty;
            CreateTime = string.Empty;
        }
    }
}
