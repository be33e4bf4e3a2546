/*
 * Outcome of a one-time code check: success and expiry.
 */
namespace GaltaDor.Models
{
    public class OTPResult
    {
        public bool IsSuccessful { get; set; }
        public bool IsExpired { get; set; }
    }
}
