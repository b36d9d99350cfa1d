/*
 * Reads metadata for a file on disk and returns it as a MetaDataProperties object, or a subclass
 * of it chosen from the file's extension. ReadAttachmentMetaData sorts the path into a category by
 * case-insensitive suffix and hands it to one reader per category. Each reader creates its own
 * subclass instance, passes it back through the ref parameter, fills the common file-system fields
 * through ReadBasicFileMetaData, then overwrites AttchmentType and adds format fields. Those
 * fields come from iTextSharp for PDF, System.Drawing for images, an Exif tag collection for JPEG,
 * or DSOFile COM properties for Office files. The only shared state is the logger; each reader
 * catches and logs its own exceptions, so callers get partly filled objects instead of exceptions.
 */
using TORTEZA.SysMessagingItems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using iTextSharp.text.exceptions;
using iTextSharp.text.pdf;
using LevDan.Exif;
using Logger;
using log4net;
namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Holds no per-file state between calls: every read builds a fresh result object, so one
    /// instance can be reused for many files.
    /// </summary>
    public class MetaDataReader
    {
        # region Variables

        /// <summary>
        /// log4net logger that every method writes its caught exceptions to; it is the only state
        /// the methods share.
        /// </summary>
        public ILog m_objLogFile;

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetaDataReader()
        {
            // The logger is looked up by the fixed name "MetaDataReader", so log4net configuration
            // for that name controls where these errors go.
            m_objLogFile = LogManager.GetLogger("MetaDataReader");
        }

        # region Public Methods

        /// <summary>
        /// Returns null only when an exception escapes before any reader assigns metaData, for
        /// example a null FilePath failing at ToLower; the readers swallow their own errors, so
        /// otherwise a result object is returned even if it is only partly filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetaDataProperties ReadAttachmentMetaData(string FilePath)
        {
            MetaDataProperties metaData = null;
            FileType FileType = FileType.UnknownFileType;

            try
            {
                // Matching is on the end of the whole path after lowercasing, so "REPORT.PDF" is a
                // PDF, while a file with no matching suffix stays UnknownFileType.
                if (FilePath.ToLower().EndsWith(".pdf"))
                {
                    FileType = FileType.PDFFile;
                }

                else if (FilePath.ToLower().EndsWith(".jpg") || FilePath.ToLower().EndsWith(".jpeg"))
                {
                    FileType = FileType.JPEGImageFile;
                }
                else if (FilePath.ToLower().EndsWith(".doc") || FilePath.ToLower().EndsWith(".docx") || FilePath.ToLower().EndsWith(".docm") || FilePath.ToLower().EndsWith(".dot") || FilePath.ToLower().EndsWith(".dotx") 
                    || FilePath.ToLower().EndsWith(".xls") || FilePath.ToLower().EndsWith(".xlsx") || FilePath.ToLower().EndsWith(".xlsm") || FilePath.ToLower().EndsWith(".xlsb")
                    || FilePath.ToLower().EndsWith(".xla") || FilePath.ToLower().EndsWith(".xlsb") || FilePath.ToLower().EndsWith(".xlam") || FilePath.ToLower().EndsWith(".ppt") || FilePath.ToLower().EndsWith(".pptx") || FilePath.ToLower().EndsWith(".pptm") || FilePath.ToLower().EndsWith(".vsd"))
                {
                    FileType = FileType.OfficeFile;
                }
                else if (FilePath.ToLower().EndsWith(".png") || FilePath.ToLower().EndsWith(".tiff") || FilePath.ToLower().EndsWith(".gif") || FilePath.ToLower().EndsWith(".bmp") ||
               FilePath.ToLower().EndsWith(".jfif") || FilePath.ToLower().EndsWith(".ico"))
                {
                    FileType = FileType.ImageFile;
                }
                // Each case passes metaData by ref because the reader replaces the null reference
                // with its own subclass instance; only the default case creates the base object
                // here.
                switch (FileType)
                {
                    case FileType.OfficeFile:
                        ReadOfficeFileMataData(FilePath, ref metaData);
                        break;
                    case FileType.ImageFile:
                        ReadImageFileMataData(FilePath, ref metaData);
                        break;
                    case FileType.PDFFile:
                        ReadPdfFileMataData(FilePath, ref metaData);
                        break;
                    case FileType.JPEGImageFile:
                        ReadJpegImageFileMataData(FilePath, ref metaData);
                        break;
                    default:
                        // Unknown types get a plain MetaDataProperties with just the file-system
                        // fields and the shell type name.
                        metaData = new MetaDataProperties();
                        ReadBasicFileMetaData(FilePath, ref metaData);
                        break;
                }

            }
            catch (Exception ex)
            {
                this.m_objLogFile.Error("MetaDataReaderReadAttachmentMetaData", ex);


            }
            return metaData;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Fills the fields common to every type. The caller must already have created
        /// p_MetaDataProperties, because this method only writes into it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadBasicFileMetaData(string p_Filepath, ref MetaDataProperties p_MetaDataProperties)
        {
            try
            {
                FileInfo fileInfo = new FileInfo(p_Filepath);

                // Sets AttchmentType to unknown every time, so each specialised reader must set
                // its own type after calling this method, never before.
                p_MetaDataProperties.AttchmentType = FileType.UnknownFileType;
                p_MetaDataProperties.FileName = fileInfo.Name;
                p_MetaDataProperties.Extension = fileInfo.Extension;
                p_MetaDataProperties.Size = fileInfo.Length;
                p_MetaDataProperties.IsReadOnly = fileInfo.IsReadOnly;
                p_MetaDataProperties.Attributes = fileInfo.Attributes;
                p_MetaDataProperties.CreationDate = fileInfo.CreationTime;
                p_MetaDataProperties.LastModifiedDate = fileInfo.LastWriteTime;
                p_MetaDataProperties.LastAccessTimeDate = fileInfo.LastAccessTime;

                // Tests only the Hidden bit of the attributes, so a file that is hidden and
                // read-only still gives true.
                p_MetaDataProperties.IsHidden = (File.GetAttributes(p_Filepath) & FileAttributes.Hidden) == FileAttributes.Hidden;

                NativeMethods.SHFILEINFO shfi = new NativeMethods.SHFILEINFO();
                // These are Win32 shell values: 0x410 combines SHGFI_TYPENAME (0x400) with
                // SHGFI_USEFILEATTRIBUTES (0x10). With those flags the type name is derived from
                // the extension and the normal-file attribute rather than from the file's
                // contents.
                uint FILE_ATTRIBUTE_NORMAL = 0x80;
                uint SHGFI_TYPENAME_USEFILEATTRIBUTES = 0x410;
                shfi = new NativeMethods.SHFILEINFO();
                NativeMethods.SHGetFileInfo(p_Filepath, FILE_ATTRIBUTE_NORMAL, ref shfi, (uint)System.Runtime.InteropServices.Marshal.SizeOf(shfi), SHGFI_TYPENAME_USEFILEATTRIBUTES);

                // szTypeName is the shell's descriptive type name for the extension, stored as
                // text alongside the raw Extension.
                p_MetaDataProperties.FileType = shfi.szTypeName;

            }

            catch (Exception ex)
            {

                this.m_objLogFile.Error("MetaDataReader =>  ReadBasicFileMetaData", ex);
            }

        }

        /// <summary>
        /// Builds an OfficeMetaData from the fixed list of summary-property names below, plus every
        /// typed custom property, through GetMetaInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadOfficeFileMataData(string p_Filepath, ref MetaDataProperties p_MetaDataProperties)
        {

            try
            {
                p_MetaDataProperties = new OfficeMetaData();
                // The dictionary must exist before GetMetaInfo runs, because SetAttributeValue
                // adds custom properties to it without checking for null.
                p_MetaDataProperties.m_ExtraProperty = new Dictionary<string, string>();
                this.ReadBasicFileMetaData(p_Filepath, ref p_MetaDataProperties);
                #region trytoget
                // Set after ReadBasicFileMetaData so that method's reset to UnknownFileType does
                // not remain.
                p_MetaDataProperties.AttchmentType = FileType.OfficeFile;

                OfficeMetaData Officemdata = p_MetaDataProperties as OfficeMetaData;
                // Each name is matched by SetAttributeValue's switch. A name with no matching case
                // still triggers that method's pass over the custom properties but sets no summary
                // field.
                ArrayList MSOfficeArribList = new ArrayList();
                MSOfficeArribList.Add("title");
                MSOfficeArribList.Add("author");
                MSOfficeArribList.Add("subject");
                MSOfficeArribList.Add("company");
                MSOfficeArribList.Add("comments");
                MSOfficeArribList.Add("application");
                MSOfficeArribList.Add("version");
                MSOfficeArribList.Add("category");
                MSOfficeArribList.Add("keywords");
                MSOfficeArribList.Add("manager");
                MSOfficeArribList.Add("last author");
                MSOfficeArribList.Add("word count");
                MSOfficeArribList.Add("page count");
                MSOfficeArribList.Add("paragraph count");
                MSOfficeArribList.Add("line count");
                MSOfficeArribList.Add("character count");
                MSOfficeArribList.Add("character count (w/spaces)");
                MSOfficeArribList.Add("byte count");
                MSOfficeArribList.Add("presentation format");
                MSOfficeArribList.Add("slide count");
                MSOfficeArribList.Add("note count");
                MSOfficeArribList.Add("hidden slides");
                MSOfficeArribList.Add("multimedia clips");
                MSOfficeArribList.Add("date created");
                MSOfficeArribList.Add("date last printed");
                MSOfficeArribList.Add("editing time (mins)");
                MSOfficeArribList.Add("revision");
                MSOfficeArribList.Add("isshared");
                // The cast object and p_MetaDataProperties refer to the same instance, so the
                // write-back afterwards keeps the reference unchanged.
                GetMetaInfo(MSOfficeArribList, p_Filepath, ref Officemdata);
                p_MetaDataProperties = Officemdata;
                #endregion

            }
            catch (Exception ex)
            {
                this.m_objLogFile.Error("MetaDataReader   ReadOfficeFileMataData", ex);
            }


        }

        /// <summary>
        /// Reads the PDF Info dictionary and page count with iTextSharp, after the common
        /// file-system fields are filled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadPdfFileMataData(string p_Filepath, ref MetaDataProperties p_MetaDataProperties)
        {
            try
            {
                p_MetaDataProperties = new PDFProperties();
                this.ReadBasicFileMetaData(p_Filepath, ref p_MetaDataProperties);

                // If the file cannot be parsed as a PDF this throws, and the catch leaves the
                // object with only the basic fields already set.
                PdfReader reader = new PdfReader(p_Filepath);

                PDFProperties pdfData = p_MetaDataProperties as PDFProperties;
                pdfData.AttchmentType = FileType.PDFFile;

                string strmoddate = null;
                string strcredate = null;
                // Keys are looked up directly in the Info dictionary; a missing key makes
                // TryGetValue write null into the target.
                reader.Info.TryGetValue("Author", out pdfData.author);
                reader.Info.TryGetValue("CreationDate", out strcredate);
                reader.Info.TryGetValue("Creator", out pdfData.application);
                reader.Info.TryGetValue("Keywords", out pdfData.keywords);
                reader.Info.TryGetValue("ModDate", out strmoddate);
                reader.Info.TryGetValue("Producer", out pdfData.pdfProducer);
                reader.Info.TryGetValue("Subject", out pdfData.subject);
                reader.Info.TryGetValue("Title", out pdfData.title);


                // PDF dates are text in the "D:YYYYMMDDHHmmSS" form, so they need converting; a
                // missing date string converts to the current time.
                pdfData.pDFModificationDate = this.ConvertStringToDateTimeFormat(strmoddate);
                pdfData.pDFCreationDate = this.ConvertStringToDateTimeFormat(strcredate);

                // NumberOfPages counts the document's pages, independent of the Info dictionary.
                pdfData.PDFPages = reader.NumberOfPages;
                pdfData.PdfVersion = reader.PdfVersion.ToString();

            }
            catch (Exception ex)
            {

                this.m_objLogFile.Error("MetaDataReader   ReadPdfFileMataData", ex);
            }



        }


        /// <summary>
        /// Parses a PDF date string by fixed positions. Any trailing time-zone part is ignored, so
        /// the result carries no offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime ConvertStringToDateTimeFormat(string strFormatDate)
        {
            DateTime dt = DateTime.Now;
            try
            {
                if (!string.IsNullOrEmpty(strFormatDate))
                {
                    // Offsets assume the "D:" prefix. For "D:YYYYMMDDHHmmSS", characters 2–5 give
                    // the year, 6–7 the month, 8–9 the day, 10–11 the hour, 12–13 the minute and
                    // 14–15 the second.
                    int year = Convert.ToInt32(strFormatDate.Substring(2, 4));
                    int month = Convert.ToInt32(strFormatDate.Substring(6, 2));
                    int day = Convert.ToInt32(strFormatDate.Substring(8, 2));
                    int hour = Convert.ToInt32(strFormatDate.Substring(10, 2));
                    int minute = Convert.ToInt32(strFormatDate.Substring(12, 2));
                    int second = Convert.ToInt32(strFormatDate.Substring(14, 2));
                    dt = new DateTime(year, month, day, hour, minute, second);
                }
            }
            catch (Exception ex)
            {
                this.m_objLogFile.Error("MetaDataReader   ConvertStringToDateTimeFormat", ex);
            }
            // Returns DateTime.Now when the input is null or empty, or when parsing throws, for
            // example on a string shorter than 16 characters; such errors are only logged.
            return dt;

        }
        /// <summary>
        /// Reads pixel size, bit depth and resolution for non-JPEG images through System.Drawing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadImageFileMataData(string p_Filepath, ref MetaDataProperties p_MetaDataProperties)
        {

            try
            {
                p_MetaDataProperties = new ImageProperties();
                this.ReadBasicFileMetaData(p_Filepath, ref p_MetaDataProperties);

                // Image.FromFile loads the file and keeps it open until the image is disposed.
                Image img = Image.FromFile(p_Filepath);



                p_MetaDataProperties.AttchmentType = FileType.ImageFile;

                ImageProperties imageMetaData = p_MetaDataProperties as ImageProperties;

                imageMetaData.BitDepth = Image.GetPixelFormatSize(img.PixelFormat);
                imageMetaData.Height = img.Height;
                imageMetaData.Width = img.Width;
                imageMetaData.BitDepth = Image.GetPixelFormatSize(img.PixelFormat);
                imageMetaData.HorizonatalResolution = img.HorizontalResolution;
                imageMetaData.VerticalResolution = img.VerticalResolution;
                // Resolution is the product of the two DPI values, so 96 by 96 gives 9216.
                imageMetaData.Resolution = img.VerticalResolution * img.HorizontalResolution;
                // Disposing releases the file, which Image.FromFile kept open.
                img.Dispose();


                p_MetaDataProperties = imageMetaData;


            }
            catch (Exception ex)
            {

                this.m_objLogFile.Error("MetaDataReader  => ReadImageFileMataData", ex);
            }



        }


        /// <summary>
        /// Copies each Exif tag onto the JpegImageProperties property of the same name by
        /// reflection. One bad tag is logged and skipped without stopping the others.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadJpegImageFileMataData(string p_Filepath, ref MetaDataProperties p_MetaDataProperties)
        {


            try
            {
                p_MetaDataProperties = new JpegImageProperties();
                this.ReadBasicFileMetaData(p_Filepath, ref p_MetaDataProperties);
                // Set right after the basic read, so the type is correct even if reading the Exif
                // tags fails.
                p_MetaDataProperties.AttchmentType = FileType.JPEGImageFile;

                // If the Exif data cannot be read this throws into the outer catch, and only the
                // basic fields remain.
                ExifTagCollection ExifTagCollection = new ExifTagCollection(p_Filepath);

                Type jpegType = p_MetaDataProperties.GetType();
                PropertyInfo property = null;

                foreach (ExifTag ExifTag in ExifTagCollection)
                {
                    try
                    {
                       // GetProperty returns null when no property matches the tag's FieldName.
                       // Reading property.Name then throws, which the per-tag catch logs before
                       // the loop moves to the next tag.
                       property =  jpegType.GetProperty(ExifTag.FieldName);

                       // These two tags use the Exif "YYYY:MM:DD HH:MM:SS" text, which
                       // Convert.ToDateTime may not parse, so they go through
                       // ConvertStringRawToDateTime.
                       if (property.Name=="DateTime" || property.Name=="DateTimeOriginal")
                       {
                           property.SetValue(p_MetaDataProperties, this.ConvertStringRawToDateTime(ExifTag.Value), null);
                       }
                       else if (property.PropertyType.Equals(typeof(DateTime)))
                       {
                           // Other DateTime properties are parsed with Convert.ToDateTime, which
                           // uses the current culture's date formats.
                           property.SetValue(p_MetaDataProperties, Convert.ToDateTime(ExifTag.Value), null);

                       }
                       else
                       {
                           // The raw tag value is assigned unchanged. If the property's type
                           // cannot accept it, SetValue throws and the per-tag catch logs it.
                           property.SetValue(p_MetaDataProperties, ExifTag.Value, null);
                       }
                      
                    }
                    catch (Exception objEx)
                    {

                        // The tag object is concatenated into the message, so its ToString output
                        // identifies the failing tag in the log.
                        this.m_objLogFile.Error("MetaDataReader  => ReadJpegImageFileMataData => foreach " + ExifTag, objEx);
                    }


                }
            }
            catch (Exception ex)
            {

                this.m_objLogFile.Error("MetaDataReader   ReadJpegImageFileMataData", ex);
            }
        }


        /// <summary>
        /// Splits the Exif text "YYYY:MM:DD HH:MM:SS" on colons and the space into six numbers.
        /// Fewer parts or non-numeric parts throw to the caller's per-tag catch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime ConvertStringRawToDateTime(string p_RawString)
        {
            // Both separators are split at once, so "YYYY:MM:DD HH:MM:SS" becomes year, month,
            // day, hour, minute and second at indexes 0 to 5.
            string[] parts = p_RawString.Split(new[] { ':', ' ' });

            int year = Convert.ToInt32(parts[0]);
            int month = Convert.ToInt32(parts[1]);
            int day = Convert.ToInt32(parts[2]);
            int hour = Convert.ToInt32(parts[3]);
            int minute = Convert.ToInt32(parts[4]);
            int second = Convert.ToInt32(parts[5]);

            return new DateTime(year, month, day, hour, minute, second);
        }


        /// <summary>
        /// Opens the Office file through the DSOFile COM component and asks SetAttributeValue to
        /// copy each listed attribute. The COM objects are released in finally whether or not
        /// reading succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMetaInfo(ArrayList p_MSOfficeArribList, string p_FilePath, ref OfficeMetaData p_OfficeMetaData)
        {

            DSOFile.OleDocumentPropertiesClass oDoc = null;
            DSOFile.SummaryProperties sumProps = null;
            try
            {
                oDoc = new DSOFile.OleDocumentPropertiesClass();
                oDoc.Open(p_FilePath, false, DSOFile.dsoFileOpenOptions.dsoOptionUseMBCStringsForNewSets);
                sumProps = oDoc.SummaryProperties;

                // Every attribute is tried separately, so one property that fails to read leaves
                // the others unaffected.
                foreach (string attribute in p_MSOfficeArribList)
                {
                    try
                    {
                        // Exceptions here are dropped without logging, so an attribute that throws
                        // simply stays unset.
                        this.SetAttributeValue(sumProps, oDoc, attribute, ref p_OfficeMetaData);
                    }
                    catch (Exception msOfficeWordDocException)
                    {

                    }
                }
                oDoc.Close(false);
            }
            catch (Exception ex)
            {
                this.m_objLogFile.Error("MetaDataReader =>   GetMetaInfo", ex);
            }
            finally
            {
                // The document and summary-property COM wrappers are both released here, on
                // success and on failure alike.
                if (oDoc != null)
                {
                    Marshal.ReleaseComObject(oDoc);
                }
                if (sumProps != null)
                {
                    Marshal.ReleaseComObject(sumProps);
                }
            }
        }


        /// <summary>
        /// Copies one summary property chosen by name. Every call also merges the document's custom
        /// properties into m_ExtraProperty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetAttributeValue(DSOFile.SummaryProperties oSummProps, DSOFile.OleDocumentPropertiesClass oDoc, string Attrib, ref OfficeMetaData p_OfficeFileData)
        {
            // The name is lowercased, so matching ignores case. A name with no case sets nothing
            // and still runs the custom-property pass below.
            switch (Attrib.ToLower())
            {
                case "title":
                    p_OfficeFileData.Title = oSummProps.Title;
                    break;
                case "author":
                    p_OfficeFileData.Author = oSummProps.Author;
                    break;
                case "subject":
                    p_OfficeFileData.Subject = oSummProps.Subject;
                    break;
                case "company":
                    p_OfficeFileData.Company = oSummProps.Company;
                    break;
                case "comments":
                    p_OfficeFileData.Comments = oSummProps.Comments;
                    break;
                case "application":
                    p_OfficeFileData.Application = oSummProps.ApplicationName;
                    break;
                case "version":
                    p_OfficeFileData.VersionNumber = oSummProps.Version;
                    break;
                case "category":
                    p_OfficeFileData.Categories = oSummProps.Category;
                    break;
                case "keywords":
                    p_OfficeFileData.Keywords = oSummProps.Keywords;
                    break;
                case "manager":
                    p_OfficeFileData.Manager = oSummProps.Manager;
                    break;
                case "last author":
                    p_OfficeFileData.LastAuthor = oSummProps.LastSavedBy;
                    break;
                case "word count":
                    p_OfficeFileData.WordCount = oSummProps.WordCount;
                    break;
                case "page count":
                    p_OfficeFileData.Pages = oSummProps.PageCount;
                    break;
                case "paragraph count":
                    p_OfficeFileData.ParagraphCount = oSummProps.ParagraphCount;
                    break;
                case "line count":
                    p_OfficeFileData.LineCount = oSummProps.LineCount;
                    break;
                case "character count":
                    p_OfficeFileData.CharacterCount = oSummProps.CharacterCount;
                    break;
                case "character count (w/spaces)":
                    p_OfficeFileData.CharacterCountwithSpaces = oSummProps.CharacterCountWithSpaces;
                    break;
                case "byte count":
                    p_OfficeFileData.ByteCount = oSummProps.ByteCount;
                    break;
                case "presentation format":
                    p_OfficeFileData.PresnetaionFormat = oSummProps.PresentationFormat;
                    break;
                case "slide count":
                    p_OfficeFileData.SlideCount = oSummProps.SlideCount;
                    break;
                case "note count":
                    p_OfficeFileData.NoteCount = oSummProps.NoteCount;
                    break;
                case "hidden slides":
                    p_OfficeFileData.HiddenSlideCount = oSummProps.HiddenSlideCount;
                    break;
                case "multimedia clips":
                    p_OfficeFileData.MultimediaClipCount = oSummProps.MultimediaClipCount;
                    break;
                case "date created":
                    // The null check keeps a missing creation date from throwing, so the
                    // ReadBasicFileMetaData file-system time stays in place.
                    if (oSummProps.DateCreated != null)
                        p_OfficeFileData.CreationDate = (DateTime)oSummProps.DateCreated;
                    break;
                case "date last printed":
                    // This value is unboxed with no null check, so a missing print date throws.
                    // GetMetaInfo swallows that exception, and the custom-property pass below is
                    // skipped for this call.
                    p_OfficeFileData.LastPrinted = (DateTime)oSummProps.DateLastPrinted;
                    break;
                case "date last saved":
                    p_OfficeFileData.LastModifiedDate = (DateTime)oSummProps.DateLastSaved;
                    break;
                case "editing time (mins)":
                    p_OfficeFileData.TotalEditingTime = oSummProps.TotalEditTime;
                    break;
                case "revision":
                    p_OfficeFileData.RevisionNumber = oSummProps.RevisionNumber;
                    break;
                case "isshared":
                    p_OfficeFileData.IsShared = oSummProps.SharedDocument;
                    break;
            }

            // This pass runs once per attribute name, so 28 times for the list built in
            // ReadOfficeFileMataData; the ContainsKey check keeps the first value for each name.
            foreach (DSOFile.CustomProperty prop in oDoc.CustomProperties)
            {
                // Custom properties of unknown type are skipped entirely and never appear in
                // m_ExtraProperty.
                if (prop.Type != DSOFile.dsoFilePropertyType.dsoPropTypeUnknown)
                {
                    if (!p_OfficeFileData.m_ExtraProperty.ContainsKey(prop.Name))
                    {
                        // Numbers, dates and flags are stored as their text.
                        p_OfficeFileData.m_ExtraProperty.Add(prop.Name, Convert.ToString(prop.Value));
                    }
                }
            }
        }

        #endregion
    }
}
