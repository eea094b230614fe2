using System;
using SQLite;

namespace BLEExample.Models
{
    /// <summary>
    /// An access card. State 2 marks a card the server has revoked.
    /// </summary>
    public class CredentialModel
    {
        [PrimaryKey]
        public long Id { get; set; }
        public string Name { get; set; }
        public string NumberId { get; set; }
        public string UIDA { get; set; }
        public string DeviceId { get; set; }
        public int State { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }
}
