/*
 * Tests MainViewModel's static scan of .vdjfolder files and its copy step, using files written
 * into a temporary directory. Each test instance uses reflection to swap in its own collection for
 * the view model's static folder list. Each test then calls the code under test and checks the
 * list contents, the copied files and the counts. Dispose deletes the whole temporary tree.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Playlister.Model;
using Playlister.ViewModel;
using Xunit;

namespace Playlister.Tests
{
    public class MainViewModelTests : IDisposable
    {
        /// <summary>
        /// These flags let the reflection lookups below find private and static members alike.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private readonly string _root = Directory.CreateTempSubdirectory("playlister").FullName;
        private readonly ObservableCollection<MyVirtualFolder> _vFolders = new ObservableCollection<MyVirtualFolder>();

        public MainViewModelTests()
        {
            // The field is static, so a null target is passed, and every test instance replaces
            // the list with a new empty one.
            typeof(MainViewModel).GetField("vFolderCollection", Any).SetValue(null, _vFolders);
        }

        public void Dispose()
        {
            // The recursive delete also removes the copy output written by the copy test.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes one song element per path, so "a.mp3" becomes &lt;VirtualFolder&gt;&lt;song
        /// path="a.mp3" idx="0" /&gt;&lt;/VirtualFolder&gt;. It creates any missing parent folders
        /// and returns the full path.
        /// </summary>
        private string WriteVFolder(string relativePath, params string[] songs)
        {
            string path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, "<VirtualFolder>" + string.Concat(songs.Select(s => "<song path=\"" + s + "\" idx=\"0\" />")) + "</VirtualFolder>");
            return path;
        }

        [Fact]
        public void ProcessDirectory_MergesFoldersOfOneNameAndSkipsTheRest()
        {
            string folders = Path.Combine("VirtualDJ", "folders");
            // Two files named Party in different .subfolders directories are expected to merge
            // into one entry.
            WriteVFolder(Path.Combine(folders, "Sets.subfolders", "Party.vdjfolder"), "a.mp3", "b.mp3");
            WriteVFolder(Path.Combine(folders, "Old.subfolders", "Party.vdjfolder"), "c.mp3");
            // My Library, Notes.xml and the unparsable Broken file are all expected to add no
            // entry.
            WriteVFolder(Path.Combine(folders, "My Library.vdjfolder"), "d.mp3");
            WriteVFolder(Path.Combine(folders, "Notes.xml"), "e.mp3");
            System.IO.File.WriteAllText(Path.Combine(_root, folders, "Broken.vdjfolder"), "<VirtualFolder><song");

            MainViewModel.ProcessDirectory(Path.Combine(_root, folders));

            MyVirtualFolder party = Assert.Single(_vFolders);
            Assert.Equal("Party", party.Name);
            // The sort makes the check independent of which Party file is read first.
            Assert.Equal(new[] { "a.mp3", "b.mp3", "c.mp3" }, party.Songs.Select(s => s.path).OrderBy(p => p));
        }

        [Fact]
        public void WorkerDoWork_CopiesTickedSongsIntoTheMirroredTree()
        {
            string song = Path.Combine(_root, "song.mp3");
            string missing = Path.Combine(_root, "missing.mp3");
            string other = Path.Combine(_root, "other.mp3");
            System.IO.File.WriteAllText(song, "song");
            System.IO.File.WriteAllText(other, "other");
            // Because the folder sits under "Vol. 1.subfolders", its song is expected at copy/Vol.
            // 1/Party/song.mp3, without the .subfolders suffix.
            MyVirtualFolder party = new MyVirtualFolder { Name = "Party", Path = Path.Combine(_root, "VirtualDJ", "folders", "Vol. 1.subfolders", "Party.vdjfolder"), Checked = true };
            party.Songs.Add(new VirtualFolderSong { path = song });
            party.Songs.Add(new VirtualFolderSong { path = missing });
            MyVirtualFolder unticked = new MyVirtualFolder { Name = "Other", Path = Path.Combine(_root, "VirtualDJ", "folders", "Other.vdjfolder") };
            unticked.Songs.Add(new VirtualFolderSong { path = other });
            _vFolders.Add(party);
            _vFolders.Add(unticked);

            // The constructor is skipped, so the worker and the not-copied list are set by hand
            // before worker_DoWork is called directly on the test thread.
            MainViewModel viewModel = (MainViewModel)RuntimeHelpers.GetUninitializedObject(typeof(MainViewModel));
            typeof(MainViewModel).GetField("worker", Any).SetValue(viewModel, new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true });
            ArrayList notCopied = new ArrayList();
            typeof(MainViewModel).GetField("_tempFileArray", Any).SetValue(viewModel, notCopied);
            viewModel.CopyToPath = Path.Combine(_root, "copy");
            MethodInfo doWork = typeof(MainViewModel).GetMethod("worker_DoWork", Any);

            doWork.Invoke(viewModel, new object[] { null, new DoWorkEventArgs(null) });

            Assert.True(System.IO.File.Exists(Path.Combine(_root, "copy", "Vol. 1", "Party", "song.mp3")));
            // The unticked folder's song must not be copied.
            Assert.False(System.IO.File.Exists(Path.Combine(_root, "copy", "Other", "other.mp3")));
            Assert.Equal(1, viewModel.FilesCopied);
            Assert.Equal(1, viewModel.CouldNotCopy);
            Model.File notFound = Assert.Single(notCopied.Cast<Model.File>());
            Assert.Equal(missing, notFound.Path);
            Assert.Equal("File doesn't exist.", notFound.Reason);

            // On the second run the song already exists at the target, so nothing is copied. The
            // list is expected to hold only this run's two entries, in song order.
            doWork.Invoke(viewModel, new object[] { null, new DoWorkEventArgs(null) });

            Assert.Equal(0, viewModel.FilesCopied);
            Assert.Equal(new[] { "File already exists.", "File doesn't exist." }, notCopied.Cast<Model.File>().Select(f => f.Reason));
        }
    }
}
