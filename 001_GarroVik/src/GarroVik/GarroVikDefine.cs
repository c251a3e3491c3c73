/*
 * Integer-valued enums name feature types and mirror modes, plus two result codes where -1 means
 * unknown, 0 success and 1 none.
 */
using Newtonsoft.Json;

namespace GarroVik {
    public enum AirFeaturetype : int {
        AirMirror = 24,
        Camera = 25,
        Screenshot = 26,
        Filemanager = 29
    }
    /// <summary>
    /// 24 and 25 match AirFeaturetype, but 26 is VirtualDisplay here and Screenshot there.
    /// </summary>
    public enum AirMirrorMode : int {
        AirMirror = 24,
        Camera = 25,
        VirtualDisplay = 26,
    }
    internal enum PostDataResultEnum : int {
        Unknow = -1,
        Ok = 0,
        None = 1
    }

    internal enum GetStringResultEnum : int {
        Unknow = -1,
        Ok = 0,
        None = 1
    }
}
