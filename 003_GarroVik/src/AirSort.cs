using System;

namespace GarroVik
{
    /// <summary>
    /// Orders of the device lists: online devices before offline ones, then by name.
    /// </summary>
    public class AirSort
    {
        public static readonly AirSort Instance = new AirSort();

        public int SortForAirDevice(AirDevice x, AirDevice y)
        {
            if (x.IsOnline != y.IsOnline)
            {
                return x.IsOnline ? -1 : 1;
            }
            return string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        public int SortForDevice(AirDevice x, AirDevice y)
        {
            return SortForAirDevice(x, y);
        }

        public int SortForNearby(AirDevice x, AirDevice y)
        {
            return SortForAirDevice(x, y);
        }

        /// <summary>
        /// Friends still being verified go last; the others by nick name.
        /// </summary>
        public int SortForFriend(AirFriend x, AirFriend y)
        {
            if (x.IsVerifying != y.IsVerifying)
            {
                return x.IsVerifying ? 1 : -1;
            }
            return string.Compare(x.NickName, y.NickName, true);
        }
    }
}
