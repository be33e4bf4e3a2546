namespace JalteTo.Mobile.Core.Validations
{
    /// <summary>
    /// Fails when the value is null or its text is empty.
    /// </summary>
    public class IsNotNullOrEmptyRule<T> : IValidationRule<T>
    {
        public string ValidationMessage { get; set; }

        public bool Check(T value)
        {
            return value != null && !string.IsNullOrEmpty(value.ToString());
        }
    }
}
