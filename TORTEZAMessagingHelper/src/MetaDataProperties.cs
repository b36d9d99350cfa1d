using System;
using System.Collections.Generic;
using System.IO;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// The facts every attachment has, as MetaDataReader fills them.
    /// </summary>
    public class MetaDataProperties
    {
        public FileType AttchmentType { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public long Size { get; set; }
        public bool IsReadOnly { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime LastAccessTimeDate { get; set; }
        public bool IsHidden { get; set; }
        /// <summary>The shell's type name of the file (empty where there is no Windows shell).</summary>
        public string FileType { get; set; }
        /// <summary>Custom document properties, by name.</summary>
        public Dictionary<string, string> m_ExtraProperty;
    }

    /// <summary>
    /// Summary properties of an Office document.
    /// </summary>
    public class OfficeMetaData : MetaDataProperties
    {
        public string Title { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Company { get; set; }
        public string Comments { get; set; }
        public string Application { get; set; }
        public string VersionNumber { get; set; }
        public string Categories { get; set; }
        public string Keywords { get; set; }
        public string Manager { get; set; }
        public string LastAuthor { get; set; }
        public string PresnetaionFormat { get; set; }
        public string RevisionNumber { get; set; }
        public int WordCount { get; set; }
        public int Pages { get; set; }
        public int ParagraphCount { get; set; }
        public int LineCount { get; set; }
        public int CharacterCount { get; set; }
        public int CharacterCountwithSpaces { get; set; }
        public int ByteCount { get; set; }
        public int SlideCount { get; set; }
        public int NoteCount { get; set; }
        public int HiddenSlideCount { get; set; }
        public int MultimediaClipCount { get; set; }
        /// <summary>Total editing time in minutes.</summary>
        public int TotalEditingTime { get; set; }
        public DateTime LastPrinted { get; set; }
        public bool IsShared { get; set; }
    }

    /// <summary>
    /// Document information of a PDF file. Fields, because the reader fills them as out arguments.
    /// </summary>
    public class PDFProperties : MetaDataProperties
    {
        public string author;
        public string application;
        public string keywords;
        public string pdfProducer;
        public string subject;
        public string title;
        public DateTime pDFModificationDate;
        public DateTime pDFCreationDate;
        public int PDFPages;
        public string PdfVersion;
    }

    /// <summary>
    /// Size and resolution of a picture.
    /// </summary>
    public class ImageProperties : MetaDataProperties
    {
        public int BitDepth { get; set; }
        public int Height { get; set; }
        public int Width { get; set; }
        public float HorizonatalResolution { get; set; }
        public float VerticalResolution { get; set; }
        public float Resolution { get; set; }
    }

    /// <summary>
    /// EXIF tags of a JPEG picture. MetaDataReader sets each property whose name is a tag's field name.
    /// </summary>
    public class JpegImageProperties : MetaDataProperties
    {
        /// <summary>When the picture was last changed.</summary>
        public DateTime DateTime { get; set; }
        /// <summary>When the picture was taken.</summary>
        public DateTime DateTimeOriginal { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Software { get; set; }
        public string Orientation { get; set; }
        public string ExposureTime { get; set; }
        public string FNumber { get; set; }
        public string FocalLength { get; set; }
    }
}
