/*
 * Builds one shared set of images, fonts, colors and sizes for the UI controls, choosing between
 * two resource sets once, based on the primary screen's working-area width. The private
 * constructor runs from the static field initializer, so every value is loaded before getInstance
 * first returns. A width under 480 pixels loads the smaller-named resources, such as the _36 and
 * _80 weather images and the _s icons. Any other width loads the _48, _116, _32 and unsuffixed
 * ones. Eight status images are appended after the branch, so both layouts share them. The arrays
 * and the list are handed out directly, so callers can still change them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Windows.Forms;

using LORROLIO.UIControls;

namespace LORROLIO.Utils
{
    /// <summary>
    /// Serves as the IListTheme implementation and as a general settings holder. The only
    /// constructor is private, so s_instance is the only instance there is.
    /// </summary>
    internal class ControlsProperties : IListTheme
    {
        #region LISTTHEME
        /// <summary>
        /// The constructor fills each three-slot array in a fixed order: slot 0 gets the resource
        /// named without a state suffix, slot 1 the '-click' one and slot 2 the '-hover' one. A
        /// caller wanting a given state has to index by that order.
        /// </summary>
        private LorrolioImage[] m_ButtonNextImages = new LorrolioImage[3];
        private LorrolioImage[] m_ButtonPreviousImages = new LorrolioImage[3];
        private LorrolioImage[] m_ButtonImages = new LorrolioImage[3];
        /// <summary>
        /// Set in both branches: search-icon.png on narrow screens, search-icon_32.png otherwise.
        /// </summary>
        LorrolioImage m_searchIcon;

        public LorrolioImage SearchIcon { get { return m_searchIcon; } }
        /// <summary>
        /// These getters return the arrays themselves, not copies, so writing into an element
        /// changes what every other reader of the singleton sees.
        /// </summary>
        public LorrolioImage[] ButtonNextImages { get { return m_ButtonNextImages; } }
        public LorrolioImage[] ButtonPreviousImages { get { return m_ButtonPreviousImages; } }
        public LorrolioImage[] ButtonImages { get { return m_ButtonImages; } }
        #endregion

        #region WEATHER
        /// <summary>
        /// In each branch the unsuffixed fields get the larger image and the ...Small fields the
        /// smaller one. For example, a narrow screen gets clouds1_80 against clouds1_36, and a
        /// wider one clouds1_116 against clouds1_48. For rain and snow, the trailing 1, 2 and 3
        /// follow the easy, medium and hard resource names. Humidity, pressure, wind and no-data
        /// have one image per branch.
        /// </summary>
        LorrolioImage m_weatherCloud1, m_weatherCloud2, m_weatherCloud3,
            m_weatherRain1, m_weatherRain2, m_weatherRain3,
            m_weatherSnow1, m_weatherSnow2, m_weatherSnow3,
            m_weatherFlash, m_weatherMoon, m_weatherSun, m_weatherNoData,
            m_weatherCloudSmall1, m_weatherCloudSmall2, m_weatherCloudSmall3,
            m_weatherRainSmall1, m_weatherRainSmall2, m_weatherRainSmall3,
            m_weatherSnowSmall1, m_weatherSnowSmall2, m_weatherSnowSmall3,
            m_weatherFlashSmall, m_weatherMoonSmall, m_weatherSunSmall,
            m_weatherHumidity, m_weatherPressure, m_weatherWind;

        /// <summary>
        /// Callers never see these initializer values, because the constructor overwrites both
        /// heights in each branch: 130 and 50 below 480 pixels wide, 170 and 70 otherwise.
        /// </summary>
        int m_weatherHeightBig = 150;
        int m_weatherHeightSmall = 50;
        /// <summary>
        /// Has no initializer. The constructor sets it to 25 on narrow screens and 35 otherwise, so
        /// by the time getInstance returns it is never 0.
        /// </summary>
        int m_weatherHeightReference;

        public LorrolioImage WeatherPressure { get { return m_weatherPressure; } }
        public LorrolioImage WeatherHumidity { get { return m_weatherHumidity; } }
        public LorrolioImage WeatherWind { get { return m_weatherWind; } }
        public LorrolioImage WeatherFlash { get { return m_weatherFlash; } }
        public LorrolioImage WeatherSun { get { return m_weatherSun; } }
        public LorrolioImage WeatherMoon { get { return m_weatherMoon; } }
        public LorrolioImage WeatherFlashSmall { get { return m_weatherFlashSmall; } }
        public LorrolioImage WeatherSunSmall { get { return m_weatherSunSmall; } }
        public LorrolioImage WeatherMoonSmall { get { return m_weatherMoonSmall; } }
        /// <summary>
        /// Loaded from the same na.png in both branches, so unlike the other weather images it does
        /// not change with screen width.
        /// </summary>
        public LorrolioImage WeatherNoData { get { return m_weatherNoData; } }

        public LorrolioImage WeatherCloudSmall1 { get { return m_weatherCloudSmall1; } }
        public LorrolioImage WeatherCloudSmall2 { get { return m_weatherCloudSmall2; } }
        public LorrolioImage WeatherCloudSmall3 { get { return m_weatherCloudSmall3; } }
        public LorrolioImage WeatherCloud1 { get { return m_weatherCloud1; } }
        public LorrolioImage WeatherCloud2 { get { return m_weatherCloud2; } }
        public LorrolioImage WeatherCloud3 { get { return m_weatherCloud3; } }

        public LorrolioImage WeatherRain1 { get { return m_weatherRain1; } }
        public LorrolioImage WeatherRain2 { get { return m_weatherRain2; } }
        public LorrolioImage WeatherRain3 { get { return m_weatherRain3; } }

        public LorrolioImage WeatherRainSmall1 { get { return m_weatherRainSmall1; } }
        public LorrolioImage WeatherRainSmall2 { get { return m_weatherRainSmall2; } }
        public LorrolioImage WeatherRainSmall3 { get { return m_weatherRainSmall3; } }

        public LorrolioImage WeatherSnow1 { get { return m_weatherSnow1; } }
        public LorrolioImage WeatherSnow2 { get { return m_weatherSnow2; } }
        public LorrolioImage WeatherSnow3 { get { return m_weatherSnow3; } }

        public LorrolioImage WeatherSnowSmall1 { get { return m_weatherSnowSmall1; } }
        public LorrolioImage WeatherSnowSmall2 { get { return m_weatherSnowSmall2; } }
        public LorrolioImage WeatherSnowSmall3 { get { return m_weatherSnowSmall3; } }

        /// <summary>
        /// These return the values chosen by the branch, not the 150 and 50 from the field
        /// initializers.
        /// </summary>
        public int WeatherHeightBig { get { return m_weatherHeightBig; } }
        public int WeatherHeightSmall { get { return m_weatherHeightSmall; } }

        public int WeatherHeightReference { get { return m_weatherHeightReference; } }

        #endregion
        /// <summary>
        /// mail24 on narrow screens, mail32 otherwise.
        /// </summary>
        LorrolioImage m_mailIcon;
        /// <summary>
        /// Both branches load the same news-read and news-unread resources, so these two do not
        /// depend on screen width.
        /// </summary>
        LorrolioImage m_NewsUnread, m_NewsRead;

        public LorrolioImage MailIcon { get { return m_mailIcon; } }
        public LorrolioImage NewsUnread { get { return m_NewsUnread; } }
        public LorrolioImage NewsRead { get { return m_NewsRead; } }

        /// <summary>
        /// Starts empty and gets exactly eight images after the branch: status, then status1
        /// through status7. They come from the project's Properties.Resources rather than from
        /// named manifest streams. Index 0 is the unsuffixed image, and each later index matches
        /// the digit in its resource name.
        /// </summary>
        List<LorrolioImage> m_statusSprite = new List<LorrolioImage>();

        /// <summary>
        /// Each color is built from a packed integer by Color.FromArgb(int), which reads the value
        /// as 0xAARRGGBB. Unlike the sizes and fonts, the constructor never reassigns these colors,
        /// so both screen layouts share them.
        /// </summary>
        Color m_listColorBackground = Color.FromArgb(15658993);
        Color m_listColorSelectedTop = Color.FromArgb(1013228);
        Color m_listColorSelectedBottom = Color.FromArgb(159467);
        Color m_listColorBorderTop = Color.FromArgb(16777215);
        Color m_listColorBorderBottom = Color.FromArgb(11119017);
        /// <summary>
        /// Both values are overwritten in each branch: 30 and 50 on narrow screens, 40 and 70
        /// otherwise. The main-row height stays below the item height in both cases.
        /// </summary>
        int m_listItemHeight = 50;
        int m_listItemHeightMainRow = 30;
        /// <summary>
        /// The constructor replaces all three Font objects in both branches. Below 480 pixels it
        /// uses 9-point, 9-point bold and 7-point Tahoma, the same sizes as these initializers;
        /// otherwise it uses 11, 11 bold and 9 point.
        /// </summary>
        Font m_fontMain = new Font("Tahoma", 9f, FontStyle.Regular);
        Font m_fontMainBold = new Font("Tahoma", 9f, FontStyle.Bold);
        Font m_fontAdditional = new Font("Tahoma", 7f, FontStyle.Regular);


        /// <summary>
        /// Each font getter returns the single Font object stored here, so every caller shares the
        /// same instance.
        /// </summary>
        public int ListItemHeightMainRow { get { return m_listItemHeightMainRow; } }
        public Font FontMain { get { return m_fontMain; } }
        public Font FontAdditional { get { return m_fontAdditional; } }
        public Font FontMainBold { get { return m_fontMainBold; } }

        public int ListItemHeight { get { return m_listItemHeight; } }
        public Color ListColorBackground { get { return m_listColorBackground; } }
        public Color ListColorSelectedTop { get { return m_listColorSelectedTop; } }
        public Color ListColorSelectedBottom { get { return m_listColorSelectedBottom; } }
        public Color ListColorBorderTop { get { return m_listColorBorderTop; } }
        public Color ListColorBorderBottom { get { return m_listColorBorderBottom; } }

        /// <summary>
        /// For these feature icons, the narrow-screen branch loads the _s-suffixed resources and
        /// the other branch the unsuffixed names. The globe icon uses globe24 against globe32.
        /// </summary>
        LorrolioImage m_NewsImage, m_NewsSearchImage, m_CurrencyImage, m_LORROLIOIcon, m_Afish,
            m_WeatherImage, m_SettingsImage, m_AddImg, m_Radio, m_globeIcon;

        /// <summary>
        /// These three are plain Bitmaps built from manifest streams, not LorrolioImage. Callers
        /// get a different type from the other icons.
        /// </summary>
        Bitmap m_currency_up, m_currency_down;
        /// <summary>
        /// logo_twitter_s_wm6 on narrow screens, logo_twitter_wm6 otherwise.
        /// </summary>
        Bitmap m_twitter;

        /// <summary>
        /// Has no initializer. It is set to 50 or 70, matching m_listItemHeight in each branch.
        /// </summary>
        int m_advertisingPanelHeight;

        public LorrolioImage NewsIcon { get { return m_NewsImage; } }
        public LorrolioImage NewsSearchIcon { get { return m_NewsSearchImage; } }
        public LorrolioImage CurrencyIcon { get { return m_CurrencyImage; } }
        public Bitmap CurrencyUp { get { return m_currency_up; } }
        public Bitmap CurrencyDown { get { return m_currency_down; } }
        public LorrolioImage LorrolioIcon { get { return m_LORROLIOIcon; } }
        public Bitmap TwitterImage { get { return m_twitter; } }
        public LorrolioImage AfishaIcon { get { return m_Afish; } }
        public LorrolioImage WeatherIcon { get { return m_WeatherImage; } }
        public LorrolioImage SettingsIcon { get { return m_SettingsImage; } }
        public LorrolioImage PlusIcon { get { return m_AddImg; } }
        public LorrolioImage GlobeIcon { get { return m_globeIcon; } }
        public LorrolioImage RadioIcon { get { return m_Radio; } }

        /// <summary>
        /// Returns the live list, so adding or removing items through it changes the sprite for
        /// every reader. With the eight items the constructor adds, any index above 7 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public List<LorrolioImage> StatusSprite { get { return m_statusSprite; } }
        public int AdvertisingPanelHeight { get { return m_advertisingPanelHeight; } }

        /// <summary>
        /// The constructor resets both offsets: 12 and -5 on narrow screens, 6 and 13 otherwise.
        /// Because the delta offset can be negative, adding it to a position can reduce that
        /// position.
        /// </summary>
        private int m_currenyRateImageOffset = 13;
        private int m_currencyDeltaOffset = 0;
        /// <summary>
        /// Set to true only by the narrow-screen branch. SmallScreen exposes the branch choice so
        /// it does not have to be derived from the screen again.
        /// </summary>
        private bool m_isSmallScreen = false;


        public int CurrencyImageOffset { get { return m_currenyRateImageOffset; } }
        public int CurrencyDeltaOffset { get { return m_currencyDeltaOffset; } }

        public bool SmallScreen { get { return m_isSmallScreen; } }


        /// <summary>
        /// Created by a static field initializer, so the constructor runs once, during type
        /// initialization. If the constructor throws, the runtime wraps the exception in a
        /// TypeInitializationException and raises it again on every later use of the type.
        /// </summary>
        static ControlsProperties s_instance = new ControlsProperties();
        /// <summary>
        /// Private, so getInstance is the only way to reach these settings.
        /// </summary>
        private ControlsProperties()
        {
            // Reads the primary screen's working area once. A later resolution or orientation
            // change reloads nothing. For example, a width of 240 takes this branch and 480 does
            // not, because the test is strictly less than 480.
            if (Screen.PrimaryScreen.WorkingArea.Width < 480)
            {
                m_searchIcon = new LorrolioImage("LORROLIO.Images.search-icon.png");

                m_weatherPressure = new LorrolioImage("LORROLIO.Images.pressure.png");
                m_weatherWind = new LorrolioImage("LORROLIO.Images.wind.png");
                m_weatherHumidity = new LorrolioImage("LORROLIO.Images.humidity.png");


                m_weatherCloudSmall1 = new LorrolioImage("LORROLIO.Images.clouds1_36.png");
                m_weatherCloudSmall2 = new LorrolioImage("LORROLIO.Images.clouds2_36.png");
                m_weatherCloudSmall3 = new LorrolioImage("LORROLIO.Images.clouds3_36.png");
                m_weatherCloud1 = new LorrolioImage("LORROLIO.Images.clouds1_80.png");
                m_weatherCloud2 = new LorrolioImage("LORROLIO.Images.clouds2_80.png");
                m_weatherCloud3 = new LorrolioImage("LORROLIO.Images.clouds3_80.png");

                m_weatherRainSmall1 = new LorrolioImage("LORROLIO.Images.rain-easy_36.png");
                m_weatherRainSmall2 = new LorrolioImage("LORROLIO.Images.rain-medium_36.png");
                m_weatherRainSmall3 = new LorrolioImage("LORROLIO.Images.rain-hard_36.png");
                m_weatherRain1 = new LorrolioImage("LORROLIO.Images.rain-easy_80.png");
                m_weatherRain2 = new LorrolioImage("LORROLIO.Images.rain-medium_80.png");
                m_weatherRain3 = new LorrolioImage("LORROLIO.Images.rain-hard_80.png");

                m_weatherSnow1 = new LorrolioImage("LORROLIO.Images.snow-easy_80.png");
                m_weatherSnow2 = new LorrolioImage("LORROLIO.Images.snow-medium_80.png");
                m_weatherSnow3 = new LorrolioImage("LORROLIO.Images.snow-hard_80.png");
                m_weatherSnowSmall1 = new LorrolioImage("LORROLIO.Images.snow-easy_36.png");
                m_weatherSnowSmall2 = new LorrolioImage("LORROLIO.Images.snow-medium_36.png");
                m_weatherSnowSmall3 = new LorrolioImage("LORROLIO.Images.snow-hard_36.png");

                m_weatherMoonSmall = new LorrolioImage("LORROLIO.Images.moon_36.png");
                m_weatherSunSmall = new LorrolioImage("LORROLIO.Images.sun_36.png");
                m_weatherFlashSmall = new LorrolioImage("LORROLIO.Images.flash_36.png");

                m_weatherMoon = new LorrolioImage("LORROLIO.Images.moon_80.png");
                m_weatherSun = new LorrolioImage("LORROLIO.Images.sun_80.png");
                m_weatherFlash = new LorrolioImage("LORROLIO.Images.flash_80.png");

                m_weatherNoData = new LorrolioImage("LORROLIO.Images.na.png");

                // 25 here against 35 in the wider branch.
                m_weatherHeightReference = 25;

                // Narrow-screen button states come from the _s-suffixed resources, placed in slots
                // 0, 1 and 2 as normal, -click and -hover.
                m_ButtonNextImages[0] = new LorrolioImage("LORROLIO.Images.next_s.png");
                m_ButtonNextImages[1] = new LorrolioImage("LORROLIO.Images.next-click_s.png");
                m_ButtonNextImages[2] = new LorrolioImage("LORROLIO.Images.next-hover_s.png");
                m_ButtonPreviousImages[0] = new LorrolioImage("LORROLIO.Images.prev_s.png");
                m_ButtonPreviousImages[1] = new LorrolioImage("LORROLIO.Images.prev-click_s.png");
                m_ButtonPreviousImages[2] = new LorrolioImage("LORROLIO.Images.prev-hover_s.png");
                m_ButtonImages[0] = new LorrolioImage("LORROLIO.Images.button_s.png");
                m_ButtonImages[1] = new LorrolioImage("LORROLIO.Images.button-click_s.png");
                m_ButtonImages[2] = new LorrolioImage("LORROLIO.Images.button-hover_s.png");

                m_globeIcon = new LorrolioImage("LORROLIO.Images.globe24.png");
                m_mailIcon = new LorrolioImage("LORROLIO.Images.mail24.png");

                // These three are read straight from the executing assembly's manifest, so each
                // name must match the embedded resource name exactly, including the
                // LORROLIO.Images prefix. GetManifestResourceStream returns null for a name it
                // does not find.
                m_currency_up = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LORROLIO.Images.currency-up_8.png"));
                m_currency_down = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LORROLIO.Images.currency-down_8.png"));
                m_twitter = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LORROLIO.Images.logo_twitter_s_wm6.png"));
                // Here the feature icons are loaded after the Bitmaps, whereas the other branch
                // loads them first. The order does not matter, because no assignment reads another
                // field.
                m_Afish = new LorrolioImage("LORROLIO.Images.show_s.png");
                m_NewsImage = new LorrolioImage("LORROLIO.Images.news_s.png");
                m_NewsSearchImage = new LorrolioImage("LORROLIO.Images.news-search_s.png");
                m_CurrencyImage = new LorrolioImage("LORROLIO.Images.money_s.png");
                m_LORROLIOIcon = new LorrolioImage("LORROLIO.Images.aiStream_s.png");

                m_WeatherImage = new LorrolioImage("LORROLIO.Images.weather_s.png");
                m_SettingsImage = new LorrolioImage("LORROLIO.Images.settings_s.png");
                m_AddImg = new LorrolioImage("LORROLIO.Images.plus_s.png");
                m_Radio = new LorrolioImage("LORROLIO.Images.radio_s.png");
                m_NewsRead = new LorrolioImage("LORROLIO.Images.news-read.png");
                m_NewsUnread = new LorrolioImage("LORROLIO.Images.news-unread.png");

                // These assignments repeat the field-initializer values for list heights and
                // fonts. Only the wider branch actually changes them, to 40, 70 and larger fonts.
                m_listItemHeightMainRow = 30;
                m_listItemHeight = 50;
                m_advertisingPanelHeight = 50;
                m_fontMain = new Font("Tahoma", 9f, FontStyle.Regular);
                m_fontMainBold = new Font("Tahoma", 9f, FontStyle.Bold);
                m_fontAdditional = new Font("Tahoma", 7f, FontStyle.Regular);
                m_weatherHeightSmall = 50;
                m_weatherHeightBig = 130;
                // Example: on a 240-pixel-wide screen, CurrencyImageOffset becomes 12 and
                // CurrencyDeltaOffset becomes -5.
                m_currenyRateImageOffset = 12;
                m_currencyDeltaOffset = -5;
                m_isSmallScreen = true;

            }
            else
            {
                // The larger resource set, used when the working area is 480 pixels wide or more.
                m_searchIcon = new LorrolioImage("LORROLIO.Images.search-icon_32.png");

                m_weatherPressure = new LorrolioImage("LORROLIO.Images.pressure32.png");
                m_weatherWind = new LorrolioImage("LORROLIO.Images.wind32.png");
                m_weatherHumidity = new LorrolioImage("LORROLIO.Images.humidity32.png");

                m_weatherCloudSmall1 = new LorrolioImage("LORROLIO.Images.clouds1_48.png");
                m_weatherCloudSmall2 = new LorrolioImage("LORROLIO.Images.clouds2_48.png");
                m_weatherCloudSmall3 = new LorrolioImage("LORROLIO.Images.clouds3_48.png");
                m_weatherCloud1 = new LorrolioImage("LORROLIO.Images.clouds1_116.png");
                m_weatherCloud2 = new LorrolioImage("LORROLIO.Images.clouds2_116.png");
                m_weatherCloud3 = new LorrolioImage("LORROLIO.Images.clouds3_116.png");

                m_weatherRainSmall1 = new LorrolioImage("LORROLIO.Images.rain-easy_48.png");
                m_weatherRainSmall2 = new LorrolioImage("LORROLIO.Images.rain-medium_48.png");
                m_weatherRainSmall3 = new LorrolioImage("LORROLIO.Images.rain-hard_48.png");
                m_weatherRain1 = new LorrolioImage("LORROLIO.Images.rain-easy_116.png");
                m_weatherRain2 = new LorrolioImage("LORROLIO.Images.rain-medium_116.png");
                m_weatherRain3 = new LorrolioImage("LORROLIO.Images.rain-hard_116.png");

                m_weatherSnow1 = new LorrolioImage("LORROLIO.Images.snow-easy_116.png");
                m_weatherSnow2 = new LorrolioImage("LORROLIO.Images.snow-medium_116.png");
                m_weatherSnow3 = new LorrolioImage("LORROLIO.Images.snow-hard_116.png");
                m_weatherSnowSmall1 = new LorrolioImage("LORROLIO.Images.snow-easy_48.png");
                m_weatherSnowSmall2 = new LorrolioImage("LORROLIO.Images.snow-medium_48.png");
                m_weatherSnowSmall3 = new LorrolioImage("LORROLIO.Images.snow-hard_48.png");

                m_weatherMoonSmall = new LorrolioImage("LORROLIO.Images.moon_48.png");
                m_weatherSunSmall = new LorrolioImage("LORROLIO.Images.sun_48.png");
                m_weatherFlashSmall = new LorrolioImage("LORROLIO.Images.flash_48.png");

                m_weatherMoon = new LorrolioImage("LORROLIO.Images.moon_116.png");
                m_weatherSun = new LorrolioImage("LORROLIO.Images.sun_116.png");
                m_weatherFlash = new LorrolioImage("LORROLIO.Images.flash_116.png");

                // The same na.png as in the narrow branch.
                m_weatherNoData = new LorrolioImage("LORROLIO.Images.na.png");

                m_weatherHeightReference = 35;

                // The unsuffixed button resources fill slots 0, 1 and 2 in the same normal, -click
                // and -hover order as the narrow branch.
                m_ButtonNextImages[0] = new LorrolioImage("LORROLIO.Images.next.png");
                m_ButtonNextImages[1] = new LorrolioImage("LORROLIO.Images.next-click.png");
                m_ButtonNextImages[2] = new LorrolioImage("LORROLIO.Images.next-hover.png");
                m_ButtonPreviousImages[0] = new LorrolioImage("LORROLIO.Images.prev.png");
                m_ButtonPreviousImages[1] = new LorrolioImage("LORROLIO.Images.prev-click.png");
                m_ButtonPreviousImages[2] = new LorrolioImage("LORROLIO.Images.prev-hover.png");
                m_ButtonImages[0] = new LorrolioImage("LORROLIO.Images.button.png");
                m_ButtonImages[1] = new LorrolioImage("LORROLIO.Images.button-click.png");
                m_ButtonImages[2] = new LorrolioImage("LORROLIO.Images.button-hover.png");


                m_globeIcon = new LorrolioImage("LORROLIO.Images.globe32.png");
                m_mailIcon = new LorrolioImage("LORROLIO.Images.mail32.png");
                m_NewsImage = new LorrolioImage("LORROLIO.Images.news.png");
                m_NewsSearchImage = new LorrolioImage("LORROLIO.Images.news-search.png");
                m_CurrencyImage = new LorrolioImage("LORROLIO.Images.money.png");
                m_LORROLIOIcon = new LorrolioImage("LORROLIO.Images.aiStream.png");
                m_Afish = new LorrolioImage("LORROLIO.Images.show.png");
                m_WeatherImage = new LorrolioImage("LORROLIO.Images.weather.png");
                m_SettingsImage = new LorrolioImage("LORROLIO.Images.settings.png");
                m_AddImg = new LorrolioImage("LORROLIO.Images.plus.png");
                m_Radio = new LorrolioImage("LORROLIO.Images.radio.png");
                m_NewsRead = new LorrolioImage("LORROLIO.Images.news-read.png");
                m_NewsUnread = new LorrolioImage("LORROLIO.Images.news-unread.png");

                // The currency arrows use the _32 resources here, against _8 on narrow screens.
                // They load through the same manifest-stream path as in the other branch.
                m_currency_up = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LORROLIO.Images.currency-up_32.png"));
                m_currency_down = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LORROLIO.Images.currency-down_32.png"));
                m_twitter = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("LORROLIO.Images.logo_twitter_wm6.png"));
                // Each item is 70 tall with a 40-tall main row. The advertising panel matches the
                // 70.
                m_listItemHeightMainRow = 40;
                m_listItemHeight = 70;
                m_advertisingPanelHeight = 70;
                // Each font is two points larger than in the narrow branch: 11, 11 bold and 9
                // against 9, 9 bold and 7.
                m_fontMain = new Font("Tahoma", 11f, FontStyle.Regular);
                m_fontMainBold = new Font("Tahoma", 11f, FontStyle.Bold);
                m_fontAdditional = new Font("Tahoma", 9f, FontStyle.Regular);
                m_weatherHeightSmall = 70;
                m_weatherHeightBig = 170;
                // Example: on a 480-pixel-wide screen, CurrencyImageOffset becomes 6 and
                // CurrencyDeltaOffset becomes 13.
                m_currenyRateImageOffset = 6;
                m_currencyDeltaOffset = 13;
                m_isSmallScreen = false;
            }
            // Runs after the if/else for both screen sizes. The order of the eight Add calls fixes
            // each image's index in StatusSprite.
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status1));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status2));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status3));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status4));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status5));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status6));
            m_statusSprite.Add(new LorrolioImage(LORROLIO.Properties.Resources.status7));
        }

        /// <summary>
        /// Uses no locking and no lazy creation. It returns the instance already built by the type
        /// initializer, which the runtime runs only once.
        /// </summary>
        public static ControlsProperties getInstance()
        {
            return s_instance;
        }

    }
}
