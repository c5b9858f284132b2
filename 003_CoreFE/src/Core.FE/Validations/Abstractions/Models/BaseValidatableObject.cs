/*
 * Base for self-validating objects: it starts valid with an empty error list, and subclasses
 * supply Validate. Moving the trigger to OnValueChanged from Disabled or Manually validates at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Core.FE.Validations.Abstractions.Interfaces;

namespace Core.FE.Validations.Abstractions.Models
{
    public abstract partial class BaseValidatableObject : IBaseValidatableObject
    {
        #region Constructors

        protected BaseValidatableObject()
        {
            Errors = Array.Empty<string>();
            IsValid = true;
        }

        #endregion

        #region Public Properties

        public virtual ValidationTrigger ValidationTrigger
        {
            get => _validationTrigger;
            set
            {
                var oldValidationTrigger = _validationTrigger;
                _validationTrigger = value;

                // Only that transition runs Validate; setting OnValueChanged again, or any other
                // change, does not.
                if ((oldValidationTrigger is ValidationTrigger.Disabled or ValidationTrigger.Manually) &&
                    _validationTrigger is ValidationTrigger.OnValueChanged)
                {
                    Validate();
                }
            }
        }

        /// <summary>
        /// Errors and IsValid are set independently; IsValid follows Errors only when UpdateIsValid
        /// runs.
        /// </summary>
        public IEnumerable<string> Errors { get; [param: DisallowNull] set; }

        public bool IsValid { get; set; }

        #endregion

        #region Public Methods

        public abstract bool Validate();

        #endregion

        #region Private Fields

        private ValidationTrigger _validationTrigger;

        #endregion
    }
}
