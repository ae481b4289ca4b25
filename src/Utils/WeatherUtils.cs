/*
 * Provides weather display helpers. getNearestWeather picks the forecast whose date lies closest
 * to a reference time. CreateImage turns one forecast into a list of image layers: sun or moon,
 * then clouds, then rain or snow. The images come from ControlsProperties in the big or small
 * variant that the style argument selects.
 */
using System;
using System.Collections.Generic;

using LORROLIO.Models;
using LORROLIO.UIControls;

namespace LORROLIO.Utils
{
    public class WeatherUtils
    {

        /// <summary>
        /// Style codes for CreateImage; any other value produces an empty list.
        /// </summary>
        public const int WEATHER_BIG = 0;
        public const int WEATHER_SMALL = 1;

        /// <summary>
        /// Cloud cover codes. Any CloudCover value other than these three gets the heaviest cloud
        /// image.
        /// </summary>
        private const int WEATHER_CLOUDS_NO = 0;
        private const int WEATHER_CLOUDS_LOW = 1;
        private const int WEATHER_CLOUDS_MID = 2;
        /// <summary>
        /// Выбор из списка погодных сводок ближайшую по дате к сегодняшнему дню
        /// </summary>
        /// <param name="weathers">Список погодных сводок</param>
        /// <returns>выбранная сводка</returns>
        public static Weather getNearestWeather(List<Weather> weathers)
        {
            // The reference time is one hour before now. For example, at 12:00 the reference is
            // 11:00, so a 12:00 forecast (1 h away) beats a 9:00 one (2 h away).
            DateTime nowTime = DateTime.Now.AddHours(-1);
            Weather w = null;
            if (weathers != null && weathers.Count > 0)
            {
                w = weathers[0];
                // Compares each forecast with the best so far by absolute distance from the
                // reference. On a tie the strict comparison keeps the earlier forecast, and a null
                // or empty list gives null.
                foreach (Weather t in weathers)
                {
                    TimeSpan span1 = new TimeSpan();
                    TimeSpan span2 = new TimeSpan();
                    DateTime wd1 = w.Date;
                    DateTime wd2 = t.Date;
                    if (nowTime > wd1)
                        span1 = nowTime.Subtract(wd1);
                    else
                        span1 = wd1.Subtract(nowTime);
                    if (nowTime > wd2)
                        span2 = nowTime.Subtract(wd2);
                    else
                        span2 = wd2.Subtract(nowTime);
                    if (span1 > span2)
                        w = t;
                }
                return w;
            }
            else
                return null;
        }

        
        /// <summary>
        /// Создание набора картинок на основе одной сводки
        /// </summary>
        /// <param name="weather">Погодная сводка</param>
        /// <param name="style">Стиль для создания картинок (WeatherUtils.WEATHER_BIG, WeatherUtils.WEATHER_SMALL)</param>
        /// <returns>Набор автинок</returns>
        public static List<LorrolioImage> CreateImage(Weather weather, int style)
        {
            ControlsProperties props = ControlsProperties.getInstance();
            
            List<LorrolioImage> imgs = new List<LorrolioImage>();
            if (style == WEATHER_SMALL)
            {
                // A null forecast gives a list holding only the no-data image.
                if (weather == null)
                {
                    imgs.Add(props.WeatherNoData);
                    return imgs;
                }
                else
                {
                    // PartOfDay 2 gives the sun and 0 gives the moon. For any other value,
                    // DateTimeUtils.getPartOfDay of the forecast date decides, and only Day gives
                    // the sun.
                    if (weather.PartOfDay == 0 || weather.PartOfDay == 2)
                    {
                        if (weather.PartOfDay == 2)
                            imgs.Add(props.WeatherSunSmall);
                        else
                            imgs.Add(props.WeatherMoonSmall);
                    }
                    else
                    {
                        if (DateTimeUtils.getPartOfDay(weather.Date) == DateTimeUtils.PartOfDay.Day)
                            imgs.Add(props.WeatherSunSmall);
                        else
                            imgs.Add(props.WeatherMoonSmall);
                    }

                    int cloud = weather.CloudCover;
                    // CloudCover 0 adds no cloud layer, 1 and 2 add the lighter images, and
                    // anything else adds the third image.
                    if (cloud == WEATHER_CLOUDS_NO)
                    { }
                    else
                    {
                        if (cloud == WEATHER_CLOUDS_LOW)
                            imgs.Add(props.WeatherCloudSmall1);
                        else
                            if (cloud == WEATHER_CLOUDS_MID)
                                imgs.Add(props.WeatherCloudSmall2);
                            else
                                imgs.Add(props.WeatherCloudSmall3);
                    }

                    // Falls 1 selects rain images and Falls 2 snow images, with Drops 1, 2 or 3
                    // picking the intensity. Any other combination, e.g. Falls 1 with Drops 0,
                    // adds no precipitation layer.
                    float power = weather.Drops;
                    switch (weather.Falls)
                    { 
                        case 0: break;
                        case 1: if (power == 1) imgs.Add(props.WeatherRainSmall1);
                             else if (power == 2) imgs.Add(props.WeatherRainSmall2);
                             else if (power == 3) imgs.Add(props.WeatherRainSmall3);
                            break;
                        case 2: if (power == 1) imgs.Add(props.WeatherSnowSmall1);
                             else if (power == 2) imgs.Add(props.WeatherSnowSmall2);
                             else if (power == 3) imgs.Add(props.WeatherSnowSmall3);
                            break;
                    }
                }
            }
            else if (style == WEATHER_BIG)
            {
                // The big style follows the same rules as the small one, using the larger images.
                if (weather == null)
                {
                    imgs.Add(props.WeatherNoData);
                    return imgs;
                }
                else
                {
                    if (weather.PartOfDay == 0 || weather.PartOfDay == 2)
                    {
                        if (weather.PartOfDay == 2)
                            imgs.Add(props.WeatherSun);
                        else
                            imgs.Add(props.WeatherMoon);
                    }

                    else if (DateTimeUtils.getPartOfDay(weather.Date) == DateTimeUtils.PartOfDay.Day)
                        imgs.Add(props.WeatherSun);
                    else
                        imgs.Add(props.WeatherMoon);
                    int cloud = weather.CloudCover;
                    if (cloud == WEATHER_CLOUDS_NO)
                    { }
                    else
                    {
                        if (cloud == WEATHER_CLOUDS_LOW)
                            imgs.Add(props.WeatherCloud1);
                        else
                            if (cloud == WEATHER_CLOUDS_MID)
                                imgs.Add(props.WeatherCloud2);
                            else
                                imgs.Add(props.WeatherCloud3);
                    }

                    float power = weather.Drops;
                    switch (weather.Falls)
                    { 
                        case 0: break;
                        case 1: if (power == 1) imgs.Add(props.WeatherRain1);
                             else if (power == 2) imgs.Add(props.WeatherRain2);
                             else if (power == 3) imgs.Add(props.WeatherRain3);
                            break;
                        case 2: if (power == 1) imgs.Add(props.WeatherSnow1);
                             else if (power == 2) imgs.Add(props.WeatherSnow2);
                             else if (power == 3) imgs.Add(props.WeatherSnow3);
                            break;
                    }
                }
            }
            // Returns the layers in the order they were added; an unrecognised style returns an
            // empty list.
            return imgs;
        }
    }
}
