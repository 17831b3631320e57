using System;
using FluentValidation;
using cyviDor.Resources;

namespace cyviDor.Model
{
    public class AddressValidator : AbstractValidator<Address>
    {
        /// <summary>
        /// All three rules share one message. AddressChecked must equal bool.TrueString, "True",
        /// exactly.
        /// </summary>
        public AddressValidator()
        {
            RuleFor(x => x.FormattedAddress).NotEmpty().WithMessage(AppResources.LbDeliverySelectAddress);
            RuleFor(x => x.Locality).NotEmpty().WithMessage(AppResources.LbDeliverySelectAddress);
            RuleFor(x => x.AddressChecked).Equal(bool.TrueString).WithMessage(AppResources.LbDeliverySelectAddress);
        }
    }
}
