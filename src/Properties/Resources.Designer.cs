namespace MovieMaker.SplitTrimModule.Properties
{
    /// <summary>
    /// The resources of Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager m_resourceManager;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (m_resourceManager == null)
                {
                    m_resourceManager = new System.Resources.ResourceManager("MovieMaker.SplitTrimModule.Properties.Resources", typeof(Resources).Assembly);
                }
                return m_resourceManager;
            }
        }

        /// <summary>
        /// The time bar's pointer.
        /// </summary>
        internal static System.Drawing.Bitmap Cursor
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("Cursor"); }
        }
    }
}
