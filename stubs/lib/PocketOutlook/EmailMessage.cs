// Stand-in for Microsoft.WindowsMobile.PocketOutlook.EmailMessage: the e-mail handed to the phone's mail program.
namespace Microsoft.WindowsMobile.PocketOutlook
{
    public class EmailMessage
    {
        private string m_subject = "";
        private string m_bodyText = "";

        public string Subject { get { return m_subject; } set { m_subject = value; } }
        public string BodyText { get { return m_bodyText; } set { m_bodyText = value; } }
    }
}
