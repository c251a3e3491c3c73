/*
 * Carries the outcome of setting a photo's orientation; Code starts at -1, and LastModified and
 * Size start at zero until they are assigned.
 */
using Serilog;
namespace GarroVik
{
    public class SetPhotoOrientationResult
    {
        public int Code
        {
            get;
            set;
        }
        public long LastModified
        {
            get;
            set;
        }
        public long Size
        {
            get;
            set;
        }
        public SetPhotoOrientationResult()
        {
            Code = -1;
            LastModified = 0;
            Size = 0;
        }
    }
}
