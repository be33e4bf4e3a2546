/*
 * A one-time code held as a number, with the optional user ID, device ID, mobile and email it goes
 * with.
 */
namespace GaltaDor.Models
{
    public class OTPModel
    {
        public int? UserID { get; set; }
        public int OTP { get; set; }
        public string DeviceUniqueID { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
    }
}
