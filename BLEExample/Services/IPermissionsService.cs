using System;

namespace BLEExample.Services
{
    /// <summary>
    /// The Bluetooth and location permissions, implemented by the platform head.
    /// </summary>
    public interface IPermissionsService
    {
        bool CheckPermissions();
        void RequestPermissions(Action callback);
    }
}
