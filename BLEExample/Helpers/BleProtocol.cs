using System.Security.Cryptography;
using System.Text;

namespace BLEExample.Helpers
{
    /// <summary>
    /// The reader handshake: the card's UIDA is sent as UTF-8, and the reader's challenge is
    /// answered with its HMAC-SHA256 keyed with the UIDA.
    /// </summary>
    public class BleProtocol
    {
        /// <summary>
        /// A missing text, such as the empty card of DevicesPage, gives no bytes.
        /// </summary>
        public byte[] StringToBytes(string text)
        {
            return Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        public byte[] GenerateResponse(byte[] challenge, string uida)
        {
            using (var hmac = new HMACSHA256(StringToBytes(uida)))
            {
                return hmac.ComputeHash(challenge);
            }
        }
    }
}
