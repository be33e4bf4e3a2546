/*
 * Declares a flag, readable and writable, that reports whether something is valid.
 */
namespace JalteTo.Mobile.Core.Validations
{
    public interface IValidity
    {
        bool IsValid { get; set; }
    }
}
