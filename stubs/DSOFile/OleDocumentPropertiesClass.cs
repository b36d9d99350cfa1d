// Stand-in for DSOFile (dsofile.dll, a Windows COM library that reads the properties of Office documents);
// not that library. Written from MetaDataReader's calls: it reads the summary and custom properties of an
// OLE compound document (.doc, .xls, .ppt, ...) through the OpenMcdf package, and writes nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using OpenMcdf;

namespace DSOFile
{
    public enum dsoFileOpenOptions
    {
        dsoOptionUseMBCStringsForNewSets
    }

    public enum dsoFilePropertyType
    {
        dsoPropTypeUnknown,
        dsoPropTypeString,
        dsoPropTypeLong,
        dsoPropTypeDouble,
        dsoPropTypeBool,
        dsoPropTypeDate
    }

    /// <summary>
    /// One user-defined (custom) property of a document.
    /// </summary>
    public class CustomProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }

        /// <summary>The kind of the value; unknown for values of a type this reader does not read.</summary>
        public dsoFilePropertyType Type
        {
            get
            {
                if (Value is string) return dsoFilePropertyType.dsoPropTypeString;
                if (Value is int) return dsoFilePropertyType.dsoPropTypeLong;
                if (Value is double) return dsoFilePropertyType.dsoPropTypeDouble;
                if (Value is bool) return dsoFilePropertyType.dsoPropTypeBool;
                if (Value is DateTime) return dsoFilePropertyType.dsoPropTypeDate;
                return dsoFilePropertyType.dsoPropTypeUnknown;
            }
        }
    }

    /// <summary>
    /// The built-in properties of a document. A property the document lacks reads as null, 0 or false.
    /// </summary>
    public class SummaryProperties
    {
        private readonly Dictionary<int, object> m_Summary;
        private readonly Dictionary<int, object> m_Document;

        internal SummaryProperties(Dictionary<int, object> p_Summary, Dictionary<int, object> p_Document)
        {
            m_Summary = p_Summary;
            m_Document = p_Document;
        }

        private static object Get(Dictionary<int, object> p_Values, int p_Id)
        {
            return p_Values.TryGetValue(p_Id, out object value) ? value : null;
        }

        private static int Number(Dictionary<int, object> p_Values, int p_Id)
        {
            return Get(p_Values, p_Id) is int value ? value : 0;
        }

        private DateTime? Date(int p_Id)
        {
            return Get(m_Summary, p_Id) is long fileTime && fileTime != 0 ? DateTime.FromFileTime(fileTime) : (DateTime?)null;
        }

        // SummaryInformation section
        public string Title => Get(m_Summary, 2) as string;
        public string Subject => Get(m_Summary, 3) as string;
        public string Author => Get(m_Summary, 4) as string;
        public string Keywords => Get(m_Summary, 5) as string;
        public string Comments => Get(m_Summary, 6) as string;
        public string LastSavedBy => Get(m_Summary, 8) as string;
        public string RevisionNumber => Get(m_Summary, 9) as string;
        /// <summary>Total editing time in minutes.</summary>
        public int TotalEditTime => Get(m_Summary, 10) is long ticks ? (int)(ticks / TimeSpan.TicksPerMinute) : 0;
        public object DateLastPrinted => Date(11);
        public object DateCreated => Date(12);
        public object DateLastSaved => Date(13);
        public int PageCount => Number(m_Summary, 14);
        public int WordCount => Number(m_Summary, 15);
        public int CharacterCount => Number(m_Summary, 16);
        public string ApplicationName => Get(m_Summary, 18) as string;

        // DocumentSummaryInformation section
        public string Category => Get(m_Document, 2) as string;
        public string PresentationFormat => Get(m_Document, 3) as string;
        public int ByteCount => Number(m_Document, 4);
        public int LineCount => Number(m_Document, 5);
        public int ParagraphCount => Number(m_Document, 6);
        public int SlideCount => Number(m_Document, 7);
        public int NoteCount => Number(m_Document, 8);
        public int HiddenSlideCount => Number(m_Document, 9);
        public int MultimediaClipCount => Number(m_Document, 10);
        public string Manager => Get(m_Document, 14) as string;
        public string Company => Get(m_Document, 15) as string;
        public int CharacterCountWithSpaces => Number(m_Document, 17);
        public bool SharedDocument => Get(m_Document, 19) is bool shared && shared;
        /// <summary>Version of the application that wrote the document, "major.minor".</summary>
        public string Version => Get(m_Document, 23) is int version ? (version >> 16) + "." + (version & 0xFFFF).ToString("0000") : null;
    }

    /// <summary>
    /// An Office document opened for its properties.
    /// </summary>
    public class OleDocumentPropertiesClass
    {
        private static readonly Guid UserDefinedProperties = new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE");

        private SummaryProperties m_SummaryProperties;
        private List<CustomProperty> m_CustomProperties;

        /// <summary>
        /// Reads the document's property sets. Throws if the file is not an OLE compound document.
        /// Nothing is ever written, so p_ReadOnly and p_Options change nothing.
        /// </summary>
        public void Open(string p_FileName, bool p_ReadOnly, dsoFileOpenOptions p_Options)
        {
            using (RootStorage root = RootStorage.OpenRead(p_FileName))
            {
                List<PropertySection> summary = PropertySection.ReadAll(root, "\u0005SummaryInformation");
                List<PropertySection> document = PropertySection.ReadAll(root, "\u0005DocumentSummaryInformation");
                PropertySection custom = document.FirstOrDefault(s => s.FormatId == UserDefinedProperties) ?? new PropertySection();
                m_SummaryProperties = new SummaryProperties(
                    summary.Count > 0 ? summary[0].Values : new Dictionary<int, object>(),
                    document.FirstOrDefault(s => s.FormatId != UserDefinedProperties)?.Values ?? new Dictionary<int, object>());
                m_CustomProperties = custom.Values
                    .Where(v => custom.Names.ContainsKey(v.Key))
                    .Select(v => new CustomProperty { Name = custom.Names[v.Key], Value = v.Value is long fileTime ? DateTime.FromFileTime(fileTime) : v.Value })
                    .ToList();
            }
        }

        public SummaryProperties SummaryProperties => m_SummaryProperties ?? throw new InvalidOperationException("No document is open.");

        public IEnumerable<CustomProperty> CustomProperties => m_CustomProperties ?? throw new InvalidOperationException("No document is open.");

        /// <summary>
        /// Closes the document. Saving is not supported; the properties are only read.
        /// </summary>
        public void Close(bool p_SaveBeforeClose)
        {
            m_SummaryProperties = null;
            m_CustomProperties = null;
        }
    }
}
