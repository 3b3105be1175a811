// Stand-in for the Chilkat mail component, which no registry serves. It has no licence here:
// UnlockComponent always refuses, and SendEmail then fails as unlicensed, as the real component does.
namespace Chilkat
{
    public class MailMan
    {
        private bool unlocked;

        public string SmtpHost { get; set; }
        public int SmtpPort { get; set; }
        public bool SmtpSsl { get; set; }
        public string SmtpUsername { get; set; }
        public string SmtpPassword { get; set; }
        public string SmtpAuthMethod { get; set; }
        public bool StartTLS { get; set; }
        public string LastErrorText { get; private set; } = string.Empty;

        public bool UnlockComponent(string unlockCode)
        {
            unlocked = false;
            LastErrorText = "UnlockComponent: the unlock code is not valid.";
            return unlocked;
        }

        public bool SendEmail(Email email)
        {
            if (!unlocked)
            {
                LastErrorText = "SendEmail: the component is not unlocked (no licence).";
            }
            return unlocked;
        }
    }

    public class Email
    {
        public string Subject { get; set; }
        public string From { get; set; }

        public void SetHtmlBody(string html)
        {
        }

        public bool AddTo(string friendlyName, string address)
        {
            return true;
        }

        public bool AddFileAttachment(string path)
        {
            return true;
        }
    }
}
