/*
 * Holds a device's name, identifier, three row images and online flag, all exposed read-only, for
 * the device table delegate to draw from.
 */
using AppKit;
using quameVik.Device;
using Foundation;


namespace GarroVik
{
    public class DeviceInfo
    {
        private string deviceName;
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
        }

        private string deviceID;
        public string DeviceID
        {
            get
            {
                return deviceID;
            }
        }

        private NSImage unactiveImage = null;
        public NSImage UnactiveImage
        {
            get
            {
                return unactiveImage;
            }
        }

        private NSImage activeImage = null;
        public NSImage ActiveImage
        {
            get
            {
                return activeImage;
            }
        }
        
        private NSImage offlineImage = null;
        public NSImage OfflineImage
        {
            get
            {
                return offlineImage;
            }
        }

        /// <summary>
        /// Defaults to false, so a DeviceInfo with no other state is drawn with OfflineImage, which
        /// itself defaults to null.
        /// </summary>
        private bool isOnline = false;
        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
        }
        
    }
}
