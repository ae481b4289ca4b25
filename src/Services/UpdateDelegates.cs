using System;

namespace LORROLIO.Services
{
    /// <summary>
    /// Raised when the server offers a newer program version; updateUrl is where it is downloaded.
    /// </summary>
    public delegate void AppUpdateHandler(object sender, string updateUrl);

    /// <summary>
    /// Raised when a banner image has been downloaded.
    /// </summary>
    public delegate void AdvertisingHandler(object sender);
}
