/*
 * Shows one feed entry as HTML in an embedded browser, with a bottom bar of previous, send, source
 * and next buttons. The category string picks which singleton service supplies neighbouring
 * entries and records read state, and the constructor marks the opened entry read at once.
 * Previous and next swap m_entry for the service's neighbour, mark it read if needed and re-render
 * through updateBrowser. Send rebuilds a context menu of sharers on each press, and item_Click
 * maps the clicked menu item back to its sharer by position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORROLIO.UIControls;
using LORROLIO.Services;
using LORROLIO.Utils;
using LORROLIO.Facebook;
using LORROLIO.Share;
using Microsoft.WindowsMobile.PocketOutlook;

namespace LORROLIO.Forms
{
    public class EntityForm : LORROLIO.UIControls.LorrolioForm
    {
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.WebBrowser browser;
        private System.Windows.Forms.Panel panelNavigation;
        private System.Windows.Forms.Panel panelBrowser;
        private System.Windows.Forms.MenuItem menuItem;
        private System.Windows.Forms.MenuItem backMenuItem;
        private LorrolioImgButton btnNext;
        private LorrolioImgButton btnPrevious;
        private LorrolioImgButton btnSend;
        private LorrolioImgButton btnSource;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The entry currently displayed; the navigation buttons replace it in place.
        /// </summary>
        private Models.Entry m_entry = null;
        private string m_category = null;
        private IRSSService m_service = null;
        /// <summary>
        /// When true, the rendered page adds the entry's author as its source.
        /// </summary>
        private bool m_isSearch = false;
        /// <summary>
        /// Kept in the same order as the items of m_sharersMenu, so an item's index finds its
        /// sharer.
        /// </summary>
        private List<Sharer> m_sharersList = new List<Sharer>();
        private ContextMenu m_sharersMenu = new ContextMenu();

        public EntityForm(string category, Models.Entry entry, String channelTitle, bool isSearch)
        {
            m_category = category;
            m_entry = entry;
            m_isSearch = isSearch;
            
            // Controls must exist before ReinitializeControls and the browser sizing below touch
            // them.
            InitializeComponent();

            ReinitializeControls();
            
            // Pushes the browser down to the working area's top and shrinks it so its bottom still
            // meets the panel's bottom.
            browser.Top = WorkingArea.Y;
            browser.Height = panelBrowser.Height - browser.Top;

            if(m_category == "news")
                m_service = NewsChannelService.getInstance();
            else if(m_category == "afisha")
                m_service = AfishaService.getInstance();
            // The entry counts as read as soon as it is opened, before anything is rendered.
            m_service.setEntriesRead(entry, null, true);
            updateBrowser();

            LayoutButtons();
            this.Text = channelTitle;
        }
        
        private void LayoutButtons()
        {
           
            ControlsProperties prop = ControlsProperties.getInstance();

            btnNext.Images = prop.ButtonNextImages;

            btnPrevious.Images = prop.ButtonPreviousImages;

            btnSource.Images = prop.ButtonImages;
            btnSource.Label = "Источник";
            btnSource.Font = prop.FontAdditional;
            btnSource.Icon = prop.GlobeIcon;
            btnSource.isBackgroundComposite = true;
 
            btnSend.Images = prop.ButtonImages;
            btnSend.Label = "Отправить";
            btnSend.Font = prop.FontAdditional;
            btnSend.Icon = prop.MailIcon;
            btnSend.isBackgroundComposite = true;


            // Each button's Left adds offsetForX on top of the running x, so the gap between
            // buttons is twice the offset; with the designer widths 46, 36, 36 and 46, a small
            // screen gives lefts 1, 48, 87 and 124, and a large one gives 5, 56, 97 and 138.
            int offsetForX;
            int offsetAdditional;
            if (ControlsProperties.getInstance().SmallScreen) 
            {
                offsetForX = 1;
                offsetAdditional = 2;
            }
            else 
            { 
                offsetForX = 5;
                offsetAdditional = 0;
            }
            
            int x = 0;
            btnPrevious.Left = x + offsetForX;
            // Centres the button vertically in the 36-pixel bar; with equal heights Top is 0.
            btnPrevious.Top = panelNavigation.Height / 2 - btnPrevious.Height / 2;

            x += btnPrevious.Width + offsetForX;
            btnSend.Left = x + offsetForX;
            btnSend.Top = panelNavigation.Height / 2 - btnSend.Height / 2;

            x += btnSend.Width + offsetForX;
            btnSource.Left = x + offsetForX + offsetAdditional;
            btnSource.Top = panelNavigation.Height / 2 - btnSource.Height / 2;

            x += btnSource.Width + offsetForX + offsetAdditional;
            btnNext.Left = x + offsetForX;
            btnNext.Top = panelNavigation.Height / 2 - btnNext.Height / 2;
        }
        
        private void updateBrowser()
        {
            // The author is shown only for search results, and only when one is present.
            string strAuthor;
            if (m_isSearch && !String.IsNullOrEmpty(m_entry.m_author))
                strAuthor = String.Format("<BR/><P><B>Источник:</B> {0}</P>", m_entry.m_author);
            else
                strAuthor = "";

            // A publish date equal to this sentinel means none is known, so the date line is left
            // out.
            DateTime nullDate = new DateTime(1800, 1, 1);

            if (!m_entry.m_published.Equals(nullDate))
            {
                DateTime pub = m_entry.m_published;
                // Minutes are zero-padded but day, month and hour are not, so 9 hours 7 minutes
                // prints as 9:07; the date paragraph sits inside the bold title tag.
                String strDate = String.Format("<P>Опубликовано {0}.{1}.{2} {3}:{4:00}</P>", pub.Day, pub.Month, pub.Year, pub.Hour, pub.Minute);
                browser.DocumentText = "<B>" + m_entry.m_title + strDate + "</B><BR/>" + m_entry.m_content + strAuthor;
            }
            else
            {
                browser.DocumentText = "<B>" + m_entry.m_title + "</B><BR/>" + m_entry.m_content + strAuthor;
            }
        }
        

        private void btnNext_Click(object sender, EventArgs e)
        {
            // On a null neighbour nothing changes and the current entry stays shown.
            Models.Entry nextEntry = m_service.getNextEntry(m_entry);
            if (nextEntry != null)
            {
                m_entry = nextEntry;
                if(!m_entry.m_read)
                    m_service.setEntriesRead(m_entry, null, true);   // новость пользователем уже прочитана, поэтому пометим ее в базе
                updateBrowser();
            }
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            Models.Entry previousEntry = m_service.getPreviousEntry(m_entry);
            if (previousEntry != null)
            {
                m_entry = previousEntry;
                if (!m_entry.m_read)
                    m_service.setEntriesRead(m_entry, null, true);

                updateBrowser();
            }
        }

        private void btnSource_Click(object sender, EventArgs e)
        {
            // Does nothing when there is no entry or the alternate link is null or empty.
            if (m_entry != null && m_entry.m_link_Alt != null && m_entry.m_link_Alt.Length > 0)
            {
                // The link is wrapped in quotes so it reaches the external process as one
                // argument.
                System.Diagnostics.Process.Start("xdg-open", "\"" + m_entry.m_link_Alt + "\"");
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Stops any page load in progress before the form closes.
            browser.Stop();
            base.OnClosing(e);
        }

        private void backMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // Both lists are rebuilt on every press, so their indices stay aligned and every
            // sharer is made for the entry shown now.
            m_sharersList.Clear();
            m_sharersMenu.MenuItems.Clear();
            m_sharersList.Add(Sharer.Create(sendViaPhoneDelegate, "Электронная почта", m_entry));
            m_sharersList.Add(Sharer.Create(new TwitterShare(m_entry)));
            m_sharersList.Add(Sharer.Create(new VkShare(m_entry)));
            m_sharersList.Add(Sharer.Create(new FbShare(m_entry)));

            foreach (Sharer item in m_sharersList)
            {
                MenuItem menuItem = new MenuItem();
                menuItem.Text = item.Title;
                menuItem.Click += new EventHandler(item_Click);
                m_sharersMenu.MenuItems.Add(menuItem);
            }
            // Opens the menu at the browser's top-left corner.
            m_sharersMenu.Show(this.browser, new System.Drawing.Point(0, 0));
        }

        /// <summary>
        /// Wraps the static email routine so email can be offered as a Sharer alongside the social
        /// ones.
        /// </summary>
        private ShareDelegate sendViaPhoneDelegate = new ShareDelegate(sendViaPhone);

        private static void sendViaPhone(Models.Entry entry)
        {

            // Builds a message whose body is a blank line, the entry content, the link to the
            // original article and a closing line about the app, each separated by blank lines,
            // then hands it to the compose form.
            EmailMessage message = new EmailMessage();
            string linkToArticle = "Ссылка на оригинальную статью " + entry.m_link_Alt;
            string linkApp = "Это соообщение создано aiStream http://newsreader.example/";
            message.Subject += entry.m_title;
            message.BodyText += "\n\n";
            message.BodyText += entry.m_content;
            message.BodyText = message.BodyText + "\n\n" + linkToArticle;
            message.BodyText = message.BodyText + "\n\n" + linkApp;

            MessagingApplication.DisplayComposeForm(message);
        }

        private void item_Click(object sender, EventArgs e)
        {
            // Finds the clicked item's position and shares through the sharer at the same
            // position; a click from an item not in the menu does nothing.
            for (int i = 0; i < m_sharersMenu.MenuItems.Count; i++)
            {
                if (m_sharersMenu.MenuItems[i] == sender)
                {
                    m_sharersList[i].Share();
                    return;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The navigation panel docks at the bottom with height 36 and the browser panel fills the
        /// rest; the button positions set here are replaced by LayoutButtons.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.menuItem = new System.Windows.Forms.MenuItem();
            this.backMenuItem = new System.Windows.Forms.MenuItem();
            this.browser = new System.Windows.Forms.WebBrowser();
            this.panelBrowser = new System.Windows.Forms.Panel();
            this.panelNavigation = new System.Windows.Forms.Panel();
            this.btnSend = new LORROLIO.UIControls.LorrolioImgButton();
            this.btnSource = new LORROLIO.UIControls.LorrolioImgButton();
            this.btnPrevious = new LORROLIO.UIControls.LorrolioImgButton();
            this.btnNext = new LORROLIO.UIControls.LorrolioImgButton();
            this.panelBrowser.SuspendLayout();
            this.panelNavigation.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItem);
            this.mainMenu.MenuItems.Add(this.backMenuItem);
            // 
            // menuItem
            // 
            this.menuItem.Text = " ";
            // 
            // backMenuItem
            // 
            this.backMenuItem.Text = "Назад";
            this.backMenuItem.Click += new System.EventHandler(this.backMenuItem_Click);
            // 
            // browser
            // 
            this.browser.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.browser.Location = new System.Drawing.Point(0, 3);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(240, 226);
            // 
            // panelBrowser
            // 
            this.panelBrowser.Controls.Add(this.browser);
            this.panelBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBrowser.Location = new System.Drawing.Point(0, 0);
            this.panelBrowser.Name = "panelBrowser";
            this.panelBrowser.Size = new System.Drawing.Size(240, 232);
            // 
            // panelNavigation
            // 
            this.panelNavigation.Controls.Add(this.btnSend);
            this.panelNavigation.Controls.Add(this.btnSource);
            this.panelNavigation.Controls.Add(this.btnPrevious);
            this.panelNavigation.Controls.Add(this.btnNext);
            this.panelNavigation.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelNavigation.Location = new System.Drawing.Point(0, 232);
            this.panelNavigation.Name = "panelNavigation";
            this.panelNavigation.Size = new System.Drawing.Size(240, 36);
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(122, 0);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(36, 36);
            this.btnSend.TabIndex = 9;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnSource
            // 
            this.btnSource.Location = new System.Drawing.Point(70, 0);
            this.btnSource.Name = "btnSource";
            this.btnSource.Size = new System.Drawing.Size(36, 36);
            this.btnSource.TabIndex = 8;
            this.btnSource.Click += new System.EventHandler(this.btnSource_Click);
            // 
            // btnPrevious
            // 
            this.btnPrevious.Location = new System.Drawing.Point(3, 0);
            this.btnPrevious.Name = "btnPrevious";
            this.btnPrevious.Size = new System.Drawing.Size(46, 36);
            this.btnPrevious.TabIndex = 7;
            this.btnPrevious.Click += new System.EventHandler(this.btnPrevious_Click);
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(191, 0);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(46, 36);
            this.btnNext.TabIndex = 6;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // EntityForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panelBrowser);
            this.Controls.Add(this.panelNavigation);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "EntityForm";
            this.Text = "EntityForm";
            this.panelBrowser.ResumeLayout(false);
            this.panelNavigation.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
