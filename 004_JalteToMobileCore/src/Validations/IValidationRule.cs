/*
 * Declares a typed validation check paired with the message that describes its failure.
 */
namespace JalteTo.Mobile.Core.Validations
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
