using System;

namespace BLEExample.Helpers
{
    public static class DeviceCode
    {
        /// <summary>
        /// A new random code that identifies this sign-in of the device.
        /// </summary>
        public static string GenerarNuevoCode()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
