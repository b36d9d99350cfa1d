namespace Office365ExpressMigrator.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Pictures of the screens, read from Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Office365ExpressMigrator.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap back
        {
            get { return (Bitmap)ResourceManager.GetObject("back", CultureInfo.InvariantCulture); }
        }

        internal static Bitmap back3
        {
            get { return (Bitmap)ResourceManager.GetObject("back3", CultureInfo.InvariantCulture); }
        }

        internal static Bitmap sectionheader
        {
            get { return (Bitmap)ResourceManager.GetObject("sectionheader", CultureInfo.InvariantCulture); }
        }

        internal static Bitmap Processing__2_
        {
            get { return (Bitmap)ResourceManager.GetObject("Processing__2_", CultureInfo.InvariantCulture); }
        }
    }
}
