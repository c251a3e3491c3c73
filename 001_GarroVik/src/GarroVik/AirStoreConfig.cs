/*
 * A mutable record of public fields: a position, a URL with extra URL parameters, an open type
 * defaulting to 1, and default and checked icons with local paths.
 */
namespace GarroVik
{
    public class AirStoreConfig
    {
        public int Position;
        public string URL = string.Empty;
        public int OpenType = 1;
        public string DefaultIconUrl = string.Empty;
        public string DefaultIconLocalPath = string.Empty;
        public string CheckIconUrl = string.Empty;
        public string CheckIconLocalPath = string.Empty;
        public string UrlParam = string.Empty;
        public string CreateTime = string.Empty;
    }
}
