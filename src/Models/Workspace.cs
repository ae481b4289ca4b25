namespace LORROLIO.Models
{
    /// <summary>
    /// A group of channels offered for subscription: its title and its channels.
    /// </summary>
    public class Workspace
    {
        public string Title = null;
        public Collection[] feeds = new Collection[0];

        public Workspace()
        {
        }
    }
}
