/*
 * Reads the metadata of the one file named on the command line through MetaDataReader and prints
 * the result's type name, then each public instance property or field whose value is not null,
 * then the custom properties one per line. The exit code is 2 for a wrong argument count, 1 when
 * no metadata comes back, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TORTEZA.MessagingHelper;

namespace MetaDataExample
{
    /// <summary>
    /// Prints the metadata of one file: MetaDataExample.exe FILE
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: MetaDataExample.exe FILE");
                return 2;
            }
            MetaDataProperties metaData = new MetaDataReader().ReadAttachmentMetaData(args[0]);
            if (metaData == null)
            {
                Console.Error.WriteLine("No metadata could be read from " + args[0]);
                return 1;
            }
            Console.WriteLine(metaData.GetType().Name);
            foreach (MemberInfo member in metaData.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
            {
                // Members that are neither properties nor fields, such as methods, get null here
                // and are skipped below.
                object value = member is PropertyInfo property ? property.GetValue(metaData, null)
                    : member is FieldInfo field ? field.GetValue(metaData) : null;
                // Dictionary values are left out because WriteLine would print only their type
                // name; the custom entries are printed one by one below.
                if (value != null && !(value is Dictionary<string, string>))
                {
                    Console.WriteLine("  {0,-26} {1}", member.Name, value);
                }
            }
            if (metaData.m_ExtraProperty != null)
            {
                foreach (KeyValuePair<string, string> custom in metaData.m_ExtraProperty)
                {
                    Console.WriteLine("  custom: {0,-18} {1}", custom.Key, custom.Value);
                }
            }
            return 0;
        }
    }
}
