/*
 * Checks that MetaDataReader.ReadAttachmentMetaData returns the right properties type and values
 * for a PDF, an OLE compound Office file, a JPEG with EXIF data and a plain text file. Each test
 * builds its file in a temporary folder of its own. The Office test writes raw property set
 * streams through three layers: Write lays out the stream header and section table, Section lays
 * out property ids and offsets, and Value encodes each typed value.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using OpenMcdf;
using TORTEZA.MessagingHelper;
using Xunit;

namespace BackEnd.Tests
{
    public class MetaDataTests : IDisposable
    {
        /// <summary>
        /// A new folder per test, since xUnit creates the class afresh for every test and disposes
        /// it afterwards, deleting the folder and all its files.
        /// </summary>
        private readonly string m_Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        public void Dispose() => Directory.Delete(m_Folder, true);

        [Fact]
        public void PdfGivesItsTitleAndAuthor()
        {
            string path = Path.Combine(m_Folder, "report.pdf");
            using (FileStream stream = File.Create(path))
            {
                Document document = new Document();
                PdfWriter.GetInstance(document, stream);
                // Title and author are added before Open, and the single paragraph fills one page,
                // which the page count assertion expects.
                document.AddTitle("Quarterly report");
                document.AddAuthor("Ana Lopez");
                document.Open();
                document.Add(new Paragraph("Figures"));
                document.Close();
            }
            PDFProperties pdf = Assert.IsType<PDFProperties>(new MetaDataReader().ReadAttachmentMetaData(path));
            Assert.Equal(FileType.PDFFile, pdf.AttchmentType);
            Assert.Equal("Quarterly report", pdf.title);
            Assert.Equal("Ana Lopez", pdf.author);
            Assert.Equal(1, pdf.PDFPages);
        }

        [Fact]
        public void OfficeFileGivesItsSummaryAndCustomProperties()
        {
            string path = Path.Combine(m_Folder, "book.xls");
            using (RootStorage root = RootStorage.Create(path))
            {
                // Property ids 2, 4 and 12 of the summary section carry the title, author and
                // creation time that the assertions below read back; the creation time is stored
                // as a FILETIME through the long case of Value.
                Write(root, "\u0005SummaryInformation", (new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9"),
                    new Dictionary<int, object> { [2] = "Budget 2024", [4] = "Ana Lopez", [12] = new DateTime(2024, 3, 1, 9, 30, 0).ToFileTime() }));
                // The document summary stream has two sections: id 15 of the first holds the
                // company, and the second holds custom properties named by its id-0 dictionary, so
                // id 2 is Amount as a double and id 3 is Client as a string.
                Write(root, "\u0005DocumentSummaryInformation", (new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE"),
                    new Dictionary<int, object> { [15] = "Contoso" }), (new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE"),
                    new Dictionary<int, object> { [0] = new Dictionary<int, string> { [2] = "Amount", [3] = "Client" }, [2] = 1250.5, [3] = "Fabrikam" }));
            }
            OfficeMetaData office = Assert.IsType<OfficeMetaData>(new MetaDataReader().ReadAttachmentMetaData(path));
            Assert.Equal(FileType.OfficeFile, office.AttchmentType);
            Assert.Equal("Budget 2024", office.Title);
            Assert.Equal("Ana Lopez", office.Author);
            Assert.Equal("Contoso", office.Company);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), office.CreationDate);
            // A number before a text: each custom property is kept, as text.
            Assert.Equal(new Dictionary<string, string> { ["Amount"] = (1250.5).ToString(), ["Client"] = "Fabrikam" }, office.m_ExtraProperty);
        }

        [Fact]
        public void JpegGivesTheDateItWasTaken()
        {
            MemoryStream exif = new MemoryStream();
            BinaryWriter w = new BinaryWriter(exif);
            // TIFF header, main directory pointing at the EXIF directory (offset 26), which holds DateTimeOriginal at 44.
            w.Write(Encoding.ASCII.GetBytes("Exif\0\0II"));
            // Offsets count from the "II" mark: the 8-byte header puts the main directory at 8,
            // which is a 2-byte count, one 12-byte entry and a 4-byte zero next link, ending at
            // 26.
            w.Write((short)42); w.Write(8);
            // Entry of type 4 (LONG), count 1, whose value 26 is the offset of the EXIF directory;
            // the trailing 0 ends the chain.
            w.Write((short)1); w.Write((ushort)0x8769); w.Write((short)4); w.Write(1); w.Write(26); w.Write(0);
            // ASCII entry of 20 bytes, the 19 date characters plus a null, stored at 26 + 18 = 44.
            w.Write((short)1); w.Write((ushort)0x9003); w.Write((short)2); w.Write(20); w.Write(44); w.Write(0);
            w.Write(Encoding.ASCII.GetBytes("2021:07:09 14:05:33\0"));
            MemoryStream image = new MemoryStream();
            using (Bitmap bitmap = new Bitmap(8, 8))
            {
                bitmap.Save(image, ImageFormat.Jpeg);
            }
            byte[] jpeg = image.ToArray();
            string path = Path.Combine(m_Folder, "photo.jpg");
            // Inserts an APP1 segment right after the 2-byte start-of-image marker; its big-endian
            // length counts its own 2 bytes, so the 70-byte EXIF block (14 + 18 + 18 + 20) gives
            // 72.
            File.WriteAllBytes(path, jpeg.Take(2).Concat(new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) })
                .Concat(exif.ToArray()).Concat(jpeg.Skip(2)).ToArray());

            JpegImageProperties photo = Assert.IsType<JpegImageProperties>(new MetaDataReader().ReadAttachmentMetaData(path));
            Assert.Equal(FileType.JPEGImageFile, photo.AttchmentType);
            Assert.Equal(new DateTime(2021, 7, 9, 14, 5, 33), photo.DateTimeOriginal);
        }

        [Fact]
        public void PlainFileGivesItsBasicFacts()
        {
            string path = Path.Combine(m_Folder, "notes.txt");
            File.WriteAllText(path, "hello");
            MetaDataProperties file = Assert.IsType<MetaDataProperties>(new MetaDataReader().ReadAttachmentMetaData(path));
            Assert.Equal(FileType.UnknownFileType, file.AttchmentType);
            Assert.Equal("notes.txt", file.FileName);
            Assert.Equal(".txt", file.Extension);
            // Five ASCII characters written without a byte-order mark give 5 bytes.
            Assert.Equal(5, file.Size);
            Assert.Equal(File.GetLastWriteTime(path), file.LastModifiedDate);
        }

        /// <summary>
        /// Writes an OLE property set stream: one section per entry, code page 1252; a string is VT_LPSTR,
        /// an int VT_I4, a double VT_R8, a long VT_FILETIME, and a dictionary the names of property id 0.
        /// </summary>
        private static void Write(RootStorage p_Root, string p_Name, params (Guid Format, Dictionary<int, object> Values)[] p_Sections)
        {
            List<byte[]> sections = p_Sections.Select(s => Section(s.Values)).ToList();
            using (CfbStream stream = p_Root.CreateStream(p_Name))
            {
                BinaryWriter w = new BinaryWriter(stream);
                // Header: byte order 0xFFFE, format version 0, a zero system identifier, a zero
                // class id and the section count, 28 bytes in all.
                w.Write((ushort)0xFFFE); w.Write((short)0); w.Write(0); w.Write(new byte[16]); w.Write(sections.Count);
                // Each section's table entry is a 16-byte format id plus a 4-byte offset, so with
                // two sections the first starts at 28 + 40 = 68 and the next at 68 plus the
                // first's length.
                int offset = 28 + 20 * sections.Count;
                for (int i = 0; i < sections.Count; offset += sections[i++].Length)
                {
                    w.Write(p_Sections[i].Format.ToByteArray()); w.Write(offset);
                }
                sections.ForEach(w.Write);
                w.Flush();
            }
        }

        private static byte[] Section(Dictionary<int, object> p_Values)
        {
            // Every section gets property 1, the code page, as a 2-byte value; this also adds the
            // key to the caller's dictionary.
            p_Values[1] = (short)1252;
            List<KeyValuePair<int, byte[]>> values = p_Values.Select(v => new KeyValuePair<int, byte[]>(v.Key, Value(v.Value))).ToList();
            MemoryStream section = new MemoryStream();
            BinaryWriter w = new BinaryWriter(section);
            // Values start after the 8-byte size and count and an 8-byte id/offset pair per
            // property; the first number written is the section's whole size.
            int offset = 8 + 8 * values.Count;
            w.Write(offset + values.Sum(v => v.Value.Length)); w.Write(values.Count);
            foreach (KeyValuePair<int, byte[]> value in values)
            {
                w.Write(value.Key); w.Write(offset); offset += value.Value.Length;
            }
            values.ForEach(v => w.Write(v.Value));
            return section.ToArray();
        }

        private static byte[] Value(object p_Value)
        {
            MemoryStream value = new MemoryStream();
            BinaryWriter w = new BinaryWriter(value);
            switch (p_Value)
            {
                // The type is written as a 4-byte int, giving the 2-byte type and the 2 zero
                // padding bytes that precede each value.
                case short number: w.Write(2); w.Write(number); break;
                case int number: w.Write(3); w.Write(number); break;
                case double number: w.Write(5); w.Write(number); break;
                case long fileTime: w.Write(0x40); w.Write(fileTime); break;
                // The count includes the terminating null; "Contoso" takes 4 + 4 + 8 = 16 bytes.
                case string text: w.Write(0x1E); w.Write(text.Length + 1); w.Write(Encoding.ASCII.GetBytes(text + "\0")); break;
                // The names dictionary has no type field: a count, then each id with its
                // null-counted name.
                case Dictionary<int, string> names:
                    w.Write(names.Count);
                    foreach (KeyValuePair<int, string> name in names)
                    {
                        w.Write(name.Key); w.Write(name.Value.Length + 1); w.Write(Encoding.ASCII.GetBytes(name.Value + "\0"));
                    }
                    break;
            }
            while (value.Length % 4 != 0) w.Write((byte)0);
            return value.ToArray();
        }
    }
}
