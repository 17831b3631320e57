/*
 * FluentValidation rules for user account data.
 */
using FluentValidation;
using cyviDor.Resources;

namespace cyviDor.Model
{
    public class UserValidator : AbstractValidator<User>
    {
        /// <summary>
        /// Names must be 3 to 20 characters of letters, accented letters or spaces, so "Ana" passes
        /// and "Al" fails. The phone needs at least 10 characters and the email must be a valid
        /// address. The id number rule is added only when enabled and requires 4 to 19 digits, so
        /// "12345" passes and "12a4" fails.
        /// </summary>
        public UserValidator(bool IdNumberEnabled)
        {

            RuleFor(x => x.FirstName).NotNull().Length(3, 20).Matches(@"^[a-zA-ZñÑÀ-ú\s]+$");
            RuleFor(x => x.LastName).NotNull().Length(3, 20).Matches(@"^[a-zA-ZñÑÀ-ú\s]+$");
            RuleFor(x => x.Phone).NotNull().MinimumLength(10);
            RuleFor(x => x.Email).NotNull().EmailAddress().WithMessage(AppResources.MessageCreateAccountErrorEmail);
            if (IdNumberEnabled)
            {
                // Each WithMessage sets the text for the check just before it, so null, length and
                // digit failures each report their own resource message.
                RuleFor(x => x.IdNumber).NotNull().WithMessage(AppResources.MessageIdNumberNotNull).Length(4, 19).WithMessage(AppResources.MessageIdNumberLength).Matches(@"^[\d]+$").WithMessage(AppResources.MessageIdNumberMatches);
            }
        }
    }
}
