/*
 * Wraps one sharing action with a display title. The action is either an IShare, opened in a
 * ShareSend form, or a ShareDelegate, called with the stored Entry. The private constructor leaves
 * the two Create overloads as the only way to build one. Share dispatches on the runtime type of
 * the stored object and does nothing when it is null.
 */
using Microsoft.WindowsMobile.PocketOutlook;
using LORROLIO.Exceptions;
using System.Windows.Forms;
using LORROLIO.Models;
using LORROLIO.Utils;
using LORROLIO.Services;
using LORROLIO.Util;

namespace LORROLIO.Share
{
        public class Sharer
        {
            private object m_share = null;
            private string m_title = null;
            private Entry m_entry = null;
            private Settings settings = Settings.getSettings();
            #region constructors
            private Sharer(object sharer, string title, Entry entry)
            {
                m_share = sharer;
                m_title = title;
                m_entry = entry;
            }

        #endregion

            public static Sharer Create(IShare share)
            {
                // The title is read once here and not refreshed later; the entry is null because
                // the IShare path never uses it.
                return new Sharer(share, share.GetTitle(), null);
            }

            public static Sharer Create(ShareDelegate share, string title, Entry entry)
            {
                return new Sharer(share, title, entry);
            }

            public void Share()
            {
                if (m_share != null)
                {
                    if (m_share is IShare)
                    {
                        FormManager.ShowForm(null, new ShareSend((IShare)m_share));
                    }
                    else 
                    if (m_share is ShareDelegate)
                    {
                        ShareDelegate sd = (ShareDelegate)m_share;
                        // The delegate receives the entry given at creation, which may be null.
                        sd(m_entry);
                    }
                }
            }

            public string Title
            {
                get
                {
                    return m_title;
                }
            }
        }
    }
