using System.Collections.Generic;

namespace Playlister.Model
{
    /// <summary>
    /// A listed virtual folder: its name, its .vdjfolder file, the user's tick and its songs
    /// </summary>
    public class MyVirtualFolder
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool Checked { get; set; }
        /// <summary>
        /// Get-only and created with the object, so never null; songs are added, never replaced.
        /// </summary>
        public List<VirtualFolderSong> Songs { get; } = new List<VirtualFolderSong>();
    }
}
