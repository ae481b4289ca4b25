namespace LORROLIO.Services
{
    /// <summary>
    /// Raised when the stored forecast of one site has been replaced.
    /// </summary>
    public delegate void WeatherUpdatedHandler(object sender, string siteId);
}
