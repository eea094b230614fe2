using System.Collections.Generic;

namespace BLEExample.Models
{
    /// <summary>
    /// The card list reply: the cards, or IsDeviceLoginCodeOk false when another device signed in.
    /// </summary>
    public class HomeModel
    {
        public bool IsDeviceLoginCodeOk { get; set; }
        public List<CredentialModel> Credentials { get; set; }
    }
}
