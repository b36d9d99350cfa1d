/*
 * Holds request keywords as string constants, each starting with a colon, giving callers one
 * shared spelling per keyword.
 */
namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// Const values are copied into the code that uses them at compile time, so any edit here needs
    /// that code rebuilt.
    /// </summary>
    public class ClientRequest
    {
        public const string INDEX = ":INDEX";
        public const string RESET = ":ResetVariables";
        public const string LOAD_DLL = ":LoadDll";
        public const string SEARCH = ":Search";
        public const string CREATE = ":CreateInstance";
        public const string IS_INSTANTIATED = ":IsSearchObjectInstantiated";
        public const string GETLIST_OF_FIELDS = ":GetListOfFieldsForIndexing";
        public const string GETLIST_FROM_XML = ":GetDllNameAndCategoryFromXmlFile";
        public const string PARAMS = ":PARAMS";
    }
}
