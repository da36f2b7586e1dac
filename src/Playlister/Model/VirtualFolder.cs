using System.Xml.Serialization;

namespace Playlister.Model
{
    /// <summary>
    /// A VirtualDJ .vdjfolder file: one song element per song
    /// </summary>
    public class VirtualFolder
    {
        /// <summary>
        /// Every song child element maps to one entry, in file order.
        /// </summary>
        [XmlElement("song")]
        public VirtualFolderSong[] song { get; set; }
    }

    public class VirtualFolderSong
    {
        [XmlAttribute("path")]
        public string path { get; set; }
    }
}
