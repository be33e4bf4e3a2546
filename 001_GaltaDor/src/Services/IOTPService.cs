using System.Threading.Tasks;
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IOTPService
    {
        /// <summary>
        /// Generate_OTP endpoint for archiving purpose
        /// </summary>
        Task<OTPResult> Generate_OTP(OTPModel otp);

        /// <summary>
        /// Validate_OTP endpoint for archiving purpose
        /// </summary>
        Task<OTPResult> Validate_OTP(int otp);
    }
}
