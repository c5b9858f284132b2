/*
 * Which identifier the page checks, phone or email, and whether it is for a forgotten password.
 */
namespace StoreApp.Forms.ViewModels.ResultPages
{
    public enum IdentifierValidationResultPageMode
    {
        PhoneNumberValidation,
        PhoneNumberValidationFromForgetPassword,
        EmailValidation,
        EmailValidationFromForgetPassword
    }
}
