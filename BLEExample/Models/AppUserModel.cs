using SQLite;

namespace BLEExample.Models
{
    /// <summary>
    /// The signed-in user as stored, and the body of the account requests.
    /// </summary>
    public class AppUserModel
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Lastname { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public string Token { get; set; }
        public string DeviceLoginCode { get; set; }
    }
}
