using System.Collections.Generic;

namespace HotelBookingEngine
{
    public static class HotelRoomsInfo
    {
        /// <summary>
        /// One text for a product's rooms (or boards), in order
        /// </summary>
        public static string GetHotelRoomInfo(List<string> rooms)
        {
            return string.Join(", ", rooms);
        }
    }
}
