// Stand-in for Microsoft.WindowsMobile.PocketOutlook.MessagingApplication: the phone's mail composer becomes a window and a print-out on standard output.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public static class MessagingApplication
    {
        /// <summary>
        /// Shows only the subject and body, read-only, and cannot send, whereas the real call opens
        /// the phone's editable compose form for the message.
        /// </summary>
        public static void DisplayComposeForm(EmailMessage message)
        {
            Console.WriteLine("Subject: " + message.Subject);
            Console.WriteLine(message.BodyText);
            Console.Out.Flush();

            Form form = new Form();
            form.Text = "Subject: " + message.Subject;
            form.ClientSize = new Size(240, 268);
            TextBox text = new TextBox();
            text.Multiline = true;
            text.ReadOnly = true;
            text.ScrollBars = ScrollBars.Vertical;
            text.Dock = DockStyle.Fill;
            text.Text = ("Subject: " + message.Subject + "\n\n" + message.BodyText).Replace("\r\n", "\n").Replace("\n", "\r\n");
            form.Controls.Add(text);
            form.Shown += delegate { text.Select(0, 0); };
            form.Show();
        }
    }
}
