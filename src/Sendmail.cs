/*
 * Emails a license key by wrapping the caller's subject and body in a fixed HTML template and
 * sending it over an SSL-enabled SMTP connection, reporting success or failure as a boolean
 * instead of throwing.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Timesheet_WinUI3
{
    public class Sendmail
    {
        /// <summary>
        /// The subject is used twice, as the mail subject and as the h2 heading, while the body
        /// sits in a pre block so its layout is kept.
        /// </summary>
        public static async Task<bool> SendEmailAsync(string toAddress, string subject, string body)
        {
            try
            {
                // Configure SMTP client
                using var smtpClient = new SmtpClient("smtp.gmail.com") // Change as needed
                {
                    Port = 587, // Common port for TLS
                    Credentials = new NetworkCredential("license.sender@mailer.example", "YOUR_SMTP_PASSWORD"),
                    EnableSsl = true,
                };

                // Compose email
                string htmlBody = $"<html><body><h2>{subject}</h2><p>Thank you for using Northwind Planner.</p><p>Your encrypted license key is:</p><pre>{body}</pre></body></html>";

                var mailMessage = new MailMessage
                {
                    From = new MailAddress("license.sender@mailer.example"),
                    Subject = subject,
                    IsBodyHtml = true,
                    Body = htmlBody
                };
                // A malformed or empty address makes this Add throw, which the catch turns into
                // false.
                mailMessage.To.Add(toAddress);

                // Send email
                await smtpClient.SendMailAsync(mailMessage);
                return true;
            }
            catch (Exception)
            {
                // Every failure, from address parsing to the SMTP send, ends here and the
                // exception is discarded, so callers see only false.
                return false;
            }
        }
    }
}
