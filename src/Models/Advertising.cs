namespace LORROLIO.Models
{
    /// <summary>
    /// Holds an ad link and the image address; both are null until set.
    /// </summary>
    class Advertising
    {
        private string m_adUrl = null;
        private string m_imgUrl = null;

        /// <summary>
        /// URL добавленное в HTML коде
        /// </summary>
        public string Url
        {
            get { return m_adUrl; }
            set { m_adUrl = value; }
        }

        /// <summary>
        /// URL от которого нужно загрузить картинку
        /// </summary>
        public string ImgUrl
        {
            get { return m_imgUrl; }
            set { m_imgUrl = value; }
        }
    }
}
