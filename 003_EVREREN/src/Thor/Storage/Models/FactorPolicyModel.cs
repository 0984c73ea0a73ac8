namespace Thor.Storage.Models
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Prism.Mvvm;

    /// <summary>
    /// Per-company PIN policy. TokencodePinMinimumLength feeds the maximum that
    /// ThorDb.GetPinSettings reports, but can never bring it below 4.
    /// </summary>
    public class FactorPolicyModel : BindableBase
    {
        private int _factorPolicyModelId;
        private bool _pinRequiredToViewTokencode;
        private bool _pinRequiredToViewTokencodeOnceMore;
        /// <summary>
        /// Can be set below 4 here; ThorDb.GetPinSettings ignores any value under its default of 4.
        /// </summary>
        private int _tokencodePinMinimumLength;
        private DateTime _lastPinPolicyUpdateTime;

        /// <summary>
        /// Gets or sets the factor policy model identifier.
        /// </summary>
        public int FactorPolicyModelId
        {
            get => _factorPolicyModelId;
            set { SetProperty(ref _factorPolicyModelId, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a user PIN is always required to view the tokencode.
        /// </summary>
        public bool PinRequiredToViewTokencode
        {
            get => _pinRequiredToViewTokencode;
            set { SetProperty(ref _pinRequiredToViewTokencode, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a user PIN is required to view the tokencode the second time around.
        /// </summary>
        public bool PinRequiredToViewTokencodeOnceMore
        {
            get => _pinRequiredToViewTokencodeOnceMore;
            set { SetProperty(ref _pinRequiredToViewTokencodeOnceMore, value); }
        }

        /// <summary>
        /// Gets or sets the minimum length of the PIN. 4 is default minimum.
        /// </summary>
        public int TokencodePinMinimumLength
        {
            get => _tokencodePinMinimumLength;
            set { SetProperty(ref _tokencodePinMinimumLength, value); }
        }

        /// <summary>
        /// Gets or sets the LastPinPolicyUpdateTime.
        /// </summary>
        public DateTime LastPinPolicyUpdateTime
        {
            get => _lastPinPolicyUpdateTime;
            set { SetProperty(ref _lastPinPolicyUpdateTime, value); }
        }
    }
}
