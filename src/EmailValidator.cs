using System.Net.Mail;

namespace Timesheet_WinUI3
{
    public static class EmailValidator
    {
        /// <summary>
        /// True for one well-formed address such as office@acme.example, with no display name.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return MailAddress.TryCreate(email, out MailAddress address) && address.Address == email;
        }
    }
}
