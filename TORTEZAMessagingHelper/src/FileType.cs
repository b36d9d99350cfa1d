namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Kind of attachment, chosen by MetaDataReader from the file's extension.
    /// </summary>
    public enum FileType
    {
        UnknownFileType,
        PDFFile,
        JPEGImageFile,
        OfficeFile,
        ImageFile
    }
}
