using System.Globalization;
using System.Linq;

namespace Calrevel.Connect.Email
{
    /// <summary>
    /// Container for email settings
    /// </summary>
    /// <remarks>
    /// These are currently all public, non readonly, fields. This is simply to allow easy testing. In a refactoring
    /// refers/sales settings should all become properties on separate settings objects
    /// </remarks>
    public class ConfirmationEmailSettings
    {
        /// <summary>The SMTP server for sending e-mails</summary>
        public string SmtpServer;

        /// <summary>The email address that e-mails will appear to be sent from</summary>
        public string SmtpSenderEmail;

        /// <summary>The human-readable name that the e-mails will appear to be sent from</summary>
        public string SmtpSenderDisplayName;

        /// <summary>The username to use when connecting to the SMTP server</summary>
        public string SmtpUsername;

        /// <summary>The password to use when connecting to the SMTP server</summary>
        public string SmtpPassword;

        /// <summary>The port to use when connecting to the SMTP server</summary>
        public int SmtpPort;

        /// <summary>Setting for whether e-mails should be sent</summary>
        public bool SendBookingConfirmationEmails;

        /// <summary>Setting for whether Print-at-Home e-mail attachments should be sent</summary>
        public bool SendPrintAtHome;

        /// <summary>Setting for whether Passes e-mail attachments should be sent</summary>
        public bool SendPasses;

        /// <summary>
        /// Specifies how to format dates that should be re-displayed to the customer. The 'long' part
        /// of the variable name refers to the format of the month - it can either be a number e.g. '01'
        /// (which corresponds to DateTimeConstants.NUMERIC_DATE_DIPLAY_FORMAT) or a string e.g. 'Jan'
        /// (which corresponds to DateTimeConstants.LONG_DATE_DIPLAY_FORMAT).
        /// </summary>
        public string LongDateDisplayFormat;

        /// <summary>The character to use to separate row and seat number in displayed seat labels</summary>
        public string RowSeatSeparator;

        /// <summary>Indicates whether the cinema operator name should be included when displaying the cinema name</summary>
        public bool IncludeCinemaOperatorInCinemaName;

        /// <summary>
        /// Specifies how to format date-times that should be re-displayed to the customer.
        /// </summary>
        public string TimeDisplayFormat;

        /// <summary>Culture settings for date/currency/number formatting</summary>
        public System.Globalization.CultureInfo BaseCulture;

        /// <summary>The E-mail address to copy all the sent e-mails to</summary>
        public string ConfirmationEmailCopyAddress;
    }
}
