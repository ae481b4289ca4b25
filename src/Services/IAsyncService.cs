using System;

namespace LORROLIO.Services
{
    public delegate void SimpleDelegate();
    public delegate void AsyncServiceDelegate(object sender, AsyncStatus status);

    /// <summary>
    /// A service that works in the background and reports its progress through AsyncStatusChanged.
    /// </summary>
    public interface IAsyncService
    {
        event AsyncServiceDelegate AsyncStatusChanged;
        AsyncStatus getStatus();
    }

    /// <summary>
    /// A service that the main menu's update-all can refresh and stop.
    /// </summary>
    public interface IUpdateable
    {
        void update();
        void cancelUpdate();
    }
}
