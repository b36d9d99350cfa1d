namespace SYSLocalLibrary
{
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    /// <summary>
    /// Reads the texts of the program from a resource file embedded in an assembly.
    /// </summary>
    public class ClassResourceManager
    {
        private readonly ResourceManager m_objResourceManager;

        public ClassResourceManager(string p_strBaseName, Assembly p_objAssembly)
        {
            this.m_objResourceManager = new ResourceManager(p_strBaseName, p_objAssembly);
        }

        /// <summary>
        /// Returns the text of the key in the given culture, or null when the key has none.
        /// </summary>
        public string GetString(string p_strKey, string p_strCultureName)
        {
            return this.m_objResourceManager.GetString(p_strKey, CultureInfo.GetCultureInfo(p_strCultureName));
        }
    }
}
