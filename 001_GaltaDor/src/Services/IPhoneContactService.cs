/*
 * Saves a Contact to the phone and returns a bool result.
 */
using GaltaDor.Models;

namespace GaltaDor.Services
{
    public interface IPhoneContactService
    {
        bool SaveContactToPhone(Contact contact);
    }
}
