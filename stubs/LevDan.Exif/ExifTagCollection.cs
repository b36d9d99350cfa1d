// Stand-in for LevDan.Exif's ExifTagCollection and ExifTag (a small EXIF reader that no registry serves); not
// that code. Written from MetaDataReader's calls; the MetadataExtractor package reads the tags.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace LevDan.Exif
{
    /// <summary>
    /// One EXIF tag of a picture.
    /// </summary>
    public class ExifTag
    {
        /// <summary>The tag's name without spaces or punctuation, e.g. "DateTimeOriginal".</summary>
        public string FieldName { get; set; }

        /// <summary>The tag's value as text; dates keep the EXIF form "yyyy:MM:dd HH:mm:ss".</summary>
        public string Value { get; set; }

        public override string ToString()
        {
            return FieldName + ": " + Value;
        }
    }

    /// <summary>
    /// The EXIF tags (main image, EXIF and GPS sections) of a picture file.
    /// </summary>
    public class ExifTagCollection : IEnumerable<ExifTag>
    {
        private readonly List<ExifTag> m_Tags = new List<ExifTag>();

        public ExifTagCollection(string fileName)
        {
            foreach (Directory directory in ImageMetadataReader.ReadMetadata(fileName))
            {
                if (!(directory is ExifDirectoryBase) || directory is ExifThumbnailDirectory)
                {
                    continue;
                }
                foreach (Tag tag in directory.Tags)
                {
                    string fieldName = new string(tag.Name.Where(char.IsLetterOrDigit).ToArray());
                    m_Tags.Add(new ExifTag { FieldName = fieldName, Value = tag.Description });
                }
            }
        }

        public IEnumerator<ExifTag> GetEnumerator()
        {
            return m_Tags.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
