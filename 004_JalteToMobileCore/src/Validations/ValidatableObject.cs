/*
 * Holds a bindable value and the rules it must meet. Setting Value checks nothing. Validate runs
 * every rule against the current Value, replaces Errors with the failing rules' messages in rule
 * order, and sets IsValid to whether that list is empty. Each setter raises PropertyChanged.
 */
#region using

using JalteTo.Mobile.Core.Base;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace JalteTo.Mobile.Core.Validations
{
    /// <summary>
    /// A value with its validation rules; Validate checks every rule against Value and keeps the
    /// messages of the rules that fail in Errors.
    /// </summary>
    public class ValidatableObject<T> : ExtendedBindableObject, IValidity
    {
        #region Fields

        private readonly List<IValidationRule<T>> _validations = new List<IValidationRule<T>>();
        private List<string> _errors = new List<string>();
        private T _value;
        /// <summary>
        /// Starts as true, so IsValid reports valid until the first Validate.
        /// </summary>
        private bool _isValid = true;

        #endregion

        #region Properties

        public List<IValidationRule<T>> Validations => _validations;

        public List<string> Errors
        {
            get => _errors;
            set
            {
                _errors = value;
                RaisePropertyChanged(() => Errors);
            }
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                RaisePropertyChanged(() => IsValid);
            }
        }

        #endregion

        #region Methods

        public bool Validate()
        {
            // A new list each time, so Errors raises a change even when the messages repeat. With
            // no rules, Errors is empty and IsValid becomes true.
            Errors = _validations.Where(v => !v.Check(Value)).Select(v => v.ValidationMessage).ToList();
            IsValid = !Errors.Any();

            return IsValid;
        }

        #endregion
    }
}
