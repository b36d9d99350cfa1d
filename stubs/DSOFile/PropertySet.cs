// Part of the stand-in for DSOFile (a Windows COM library); not that library. Reads the OLE property set
// streams of a compound document (the "\x05SummaryInformation" and "\x05DocumentSummaryInformation" streams),
// which the OpenMcdf package hands over as plain streams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using OpenMcdf;

namespace DSOFile
{
    /// <summary>
    /// One section of a property set: values by property id, and the names of the user-defined properties.
    /// </summary>
    internal class PropertySection
    {
        public Guid FormatId;
        public Dictionary<int, object> Values = new Dictionary<int, object>();
        public Dictionary<int, string> Names = new Dictionary<int, string>();

        /// <summary>
        /// Reads the sections of the named property set stream; none if the document has no such stream.
        /// </summary>
        public static List<PropertySection> ReadAll(RootStorage p_Root, string p_StreamName)
        {
            List<PropertySection> sections = new List<PropertySection>();
            if (!p_Root.TryOpenStream(p_StreamName, out CfbStream stream))
            {
                return sections;
            }
            byte[] data;
            using (stream)
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                data = copy.ToArray();
            }
            // Header: byte order, version, system id, class id (28 bytes) then the count of sections, each
            // listed as a format id and the offset of the section.
            int count = BitConverter.ToInt32(data, 24);
            for (int i = 0; i < count; i++)
            {
                byte[] formatId = new byte[16];
                Array.Copy(data, 28 + i * 20, formatId, 0, 16);
                PropertySection section = Read(data, BitConverter.ToInt32(data, 44 + i * 20));
                section.FormatId = new Guid(formatId);
                sections.Add(section);
            }
            return sections;
        }

        private static PropertySection Read(byte[] p_Data, int p_Start)
        {
            PropertySection section = new PropertySection();
            int count = BitConverter.ToInt32(p_Data, p_Start + 4);
            int codePage = 1252;
            for (int i = 0; i < count; i++)
            {
                if (BitConverter.ToInt32(p_Data, p_Start + 8 + i * 8) == 1)
                {
                    codePage = (ushort)BitConverter.ToInt16(p_Data, p_Start + BitConverter.ToInt32(p_Data, p_Start + 12 + i * 8) + 4);
                }
            }
            Encoding encoding = Encoding.GetEncoding(codePage);
            for (int i = 0; i < count; i++)
            {
                int id = BitConverter.ToInt32(p_Data, p_Start + 8 + i * 8);
                int position = p_Start + BitConverter.ToInt32(p_Data, p_Start + 12 + i * 8);
                if (id == 0)
                {
                    ReadNames(p_Data, position, encoding, section.Names);
                }
                else if (id != 1)
                {
                    section.Values[id] = ReadValue(p_Data, position, encoding);
                }
            }
            return section;
        }

        /// <summary>
        /// The dictionary (property id 0): user-defined property ids and their names.
        /// </summary>
        private static void ReadNames(byte[] p_Data, int p_Position, Encoding p_Encoding, Dictionary<int, string> p_Names)
        {
            int count = BitConverter.ToInt32(p_Data, p_Position);
            int position = p_Position + 4;
            bool unicode = p_Encoding.CodePage == 1200;
            for (int i = 0; i < count; i++)
            {
                int id = BitConverter.ToInt32(p_Data, position);
                int length = BitConverter.ToInt32(p_Data, position + 4) * (unicode ? 2 : 1);
                p_Names[id] = p_Encoding.GetString(p_Data, position + 8, length).TrimEnd('\0');
                position += 8 + (unicode ? (length + 3) / 4 * 4 : length);
            }
        }

        /// <summary>
        /// A typed value: text, number, flag, or a FILETIME as a long; null for the types not read.
        /// </summary>
        private static object ReadValue(byte[] p_Data, int p_Position, Encoding p_Encoding)
        {
            int position = p_Position + 4;
            switch (BitConverter.ToUInt16(p_Data, p_Position))
            {
                case 2:     // VT_I2
                    return (int)BitConverter.ToInt16(p_Data, position);
                case 3:     // VT_I4
                case 0x16:  // VT_INT
                    return BitConverter.ToInt32(p_Data, position);
                case 0x13:  // VT_UI4
                    return (int)BitConverter.ToUInt32(p_Data, position);
                case 5:     // VT_R8
                    return BitConverter.ToDouble(p_Data, position);
                case 0x0B:  // VT_BOOL
                    return BitConverter.ToInt16(p_Data, position) != 0;
                case 0x1E:  // VT_LPSTR
                    return p_Encoding.GetString(p_Data, position + 4, BitConverter.ToInt32(p_Data, position)).TrimEnd('\0');
                case 0x1F:  // VT_LPWSTR
                    return Encoding.Unicode.GetString(p_Data, position + 4, BitConverter.ToInt32(p_Data, position) * 2).TrimEnd('\0');
                case 0x40:  // VT_FILETIME
                    return BitConverter.ToInt64(p_Data, position);
                default:
                    return null;
            }
        }
    }
}
