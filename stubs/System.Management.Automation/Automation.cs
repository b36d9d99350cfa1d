// Stand-in for PowerShell's PSCredential and PSObject (System.Management.Automation); not the
// published library. Written from this project's callers: only the members they use.
namespace System.Management.Automation
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// A user name with its password, as a cmdlet's -Credential parameter takes it.
    /// </summary>
    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public SecureString Password { get; }

        /// <summary>
        /// The password as plain text, for checking it against the account.
        /// </summary>
        internal string PlainPassword()
        {
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(Password);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }

    /// <summary>
    /// One object written by a command, with named properties.
    /// </summary>
    public class PSObject
    {
        public PSObject()
        {
            Properties = new PSMemberInfoCollection<PSPropertyInfo>();
        }

        public PSMemberInfoCollection<PSPropertyInfo> Properties { get; }
    }

    /// <summary>
    /// A named property of a PSObject.
    /// </summary>
    public class PSPropertyInfo
    {
        public PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; set; }
    }

    /// <summary>
    /// Properties looked up by name, ignoring case; a name that is not there gives null.
    /// </summary>
    public class PSMemberInfoCollection<T> where T : PSPropertyInfo
    {
        private readonly Dictionary<string, T> m_objMembers = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);

        public T this[string name]
        {
            get
            {
                T member;
                return m_objMembers.TryGetValue(name, out member) ? member : null;
            }
        }

        public void Add(T member)
        {
            m_objMembers[member.Name] = member;
        }
    }
}
