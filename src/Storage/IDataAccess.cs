namespace LORROLIO.Storage
{
    /// <summary>
    /// Local storage of one kind of object. type picks what is stored where a class keeps more
    /// than one kind; name picks the object.
    /// </summary>
    public interface IDataAccess
    {
        object getObject(string type, string name);
        void setObject(string type, string name, object value);
        void deleteObject(string type, string name);
    }
}
