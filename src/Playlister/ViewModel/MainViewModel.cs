/*
 * Finds VirtualDJ virtual-folder files on the connected drives, lets the user check folders and
 * pick a target directory, and copies each listed song into a matching subfolder tree there. The
 * constructor reads the drive list, scans for folder files into a static collection and then wires
 * up a BackgroundWorker; the scan has to finish first because the copy reads that collection.
 * Start runs worker_DoWork off the UI thread, which counts and copies songs, reports progress and
 * gathers failed copies in _tempFileArray. worker_RunWorkerCompleted then moves those failures
 * into Files for display and shows the outcome. The commands enable or disable themselves
 * depending on whether the worker is busy.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Reflection;
using System.Collections.ObjectModel;

using System.IO;
using System.Collections;
using System.Xml.Serialization;
using System.Xml;

using DialogResult = System.Windows.Forms.DialogResult;
using Playlister.Model;

namespace Playlister.ViewModel
{
    class MainViewModel : ViewModelBase   
    {
        #region init
        public MainViewModel()
        {
            // Each command pairs an action with a can-execute check. Most of these checks read
            // worker.IsBusy, so they depend on worker being assigned later in this constructor.
            Exit = new RelayCommand(OnExitExecuted, OnCanExitExecute);
            Start = new RelayCommand(OnStartExecuted, OnCanStartExecute);
            Stop = new RelayCommand(OnStopExecuted, OnCanStopExecute);
            CopyToFolder = new RelayCommand(OnCopyToFolderExecuted, OnCanCopyToFolderExecute);
            OpenFolder = new RelayCommand(OnOpenFolderExecuted, OnCanOpenFolder);

            _version = "version " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _tempFileArray = new ArrayList();
            
            Files = new ObservableCollection<Model.File>();

            // These two are static fields, so each new view model replaces the collections that
            // the static scan methods fill.
            vFolderCollection = new ObservableCollection<MyVirtualFolder>();
            _vFolderFolderPaths = new ArrayList();
            
            // The status window stays up while drives are read and scanned. It is closed in
            // finally, even if setup throws.
            StatusWindow wndSplash = new StatusWindow();

            wndSplash.Show();
            
            try
            {
                // Order matters here: getVFolders walks _connectedDrives, which
                // ReadingConnectedDrives must fill first.
                ReadingConnectedDrives();
                getVFolders();
                wndSplash.Close();
                
                // The worker reports progress and accepts cancellation. Its progress and completed
                // events are raised on the thread that started it, where they update bound
                // properties.
                worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.WorkerReportsProgress = true;
                worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
                worker.WorkerSupportsCancellation = true;
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own message.
                MessageBox.Show((ex.InnerException ?? ex).Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                wndSplash.Close();                                
            }                        
            
        }
        #endregion

        #region properties        

        #region commands
        public ICommand OpenPlaylist
        {
            get;
            private set;
        }
        
        public ICommand Exit
        {
            get;
            private set;
        }

        public ICommand Start
        {
            get;
            private set;
        }

        public ICommand Stop
        {
            get;
            private set;
        }

        public ICommand CopyToFolder
        {
            get;
            private set;
        }

        public ICommand OpenFolder
        {
            get;
            private set;
        }

      

        #endregion

        // Backing Fields        
        private ObservableCollection<Model.File> _files;
        private ICollectionView _filesCV;
        private Model.File _selectedFile;
        private string _version;
        /// <summary>
        /// Static because the static scan methods read it. It is filled once per constructor, by
        /// ReadingConnectedDrives.
        /// </summary>
        private static DriveInfo[] _connectedDrives; 
        /// <summary>
        /// Existing folders directories found on the drives. ReadVFolders scans each of them
        /// recursively.
        /// </summary>
        private static ArrayList _vFolderFolderPaths;
        /// <summary>
        /// Holds one entry per distinct folder-file name. Songs from files with the same name are
        /// merged into the first entry found.
        /// </summary>
        private static ObservableCollection<MyVirtualFolder> vFolderCollection;
        
        /// <summary>
        /// Target root chosen in the dialog. Start stays disabled while it is blank.
        /// </summary>
        private string _copyToPath;
        private string _copyToDrive;

        /// <summary>
        /// Bound counters, reset at the start of each run. FilesRead counts every song attempted,
        /// whether or not it was copied, and drives the percentage.
        /// </summary>
        private int _couldNotCopy;
        private int _filesRead;
        private int _filesCopied;

        private string _status;
        private bool _progressBarVisible;
        private double _progressBarProgress;
         
        /// <summary>
        /// Failed copies collected by the worker. They reach Files only in
        /// worker_RunWorkerCompleted, which runs on the UI thread.
        /// </summary>
        private ArrayList _tempFileArray;

        /// <summary>
        /// Created in the constructor. Its IsBusy state gates Start, Stop and the folder picker.
        /// </summary>
        readonly BackgroundWorker worker;

        #region View Model Prop

        /// <summary>
        /// Exposes the static collection, so setting it replaces the collection for every instance
        /// and raises a change notification.
        /// </summary>
        public ObservableCollection<MyVirtualFolder> VFolderCollection
        {
            get { return vFolderCollection; }
            set
            {
                vFolderCollection = value;
                this.Changed("VFolderCollection");
            }
        }

        public string Version 
        { 
            get 
            { 
                return _version;
            } 
            set
            {
                _version = value;
                this.Changed("Version");
            }
        }

        public Model.File SelectedFile
        {
            get
            {
                return _selectedFile;
            }

            set
            {
                _selectedFile = value;
                this.Changed("SelectedFile");
            }
        }
        public ICollectionView FilesCV
        {
            get
            {
                return _filesCV;
            }

            set
            {
                _filesCV = value;
                this.Changed("FilesCV");
            }

        }

        public bool ProgressBarVisible
        {
            get
            {
                return _progressBarVisible;
            }

            set
            {
                _progressBarVisible = value;
                this.Changed("ProgressBarVisible");
            }
        }

        public double ProgressBarProgress
        {
            get
            {
                return _progressBarProgress;
            }

            set
            {
                _progressBarProgress = value;
                this.Changed("ProgressBarProgress");
            }
        }

        public int FilesRead { get { return _filesRead; } set { _filesRead = value; this.Changed("FilesRead"); } }
        public int FilesCopied { get { return _filesCopied; } set { _filesCopied = value; this.Changed("FilesCopied"); } }
        public string Status { get { return _status; } set { _status = value; this.Changed("Status"); } }
        public int CouldNotCopy { get { return _couldNotCopy; } set { _couldNotCopy = value; this.Changed("CouldNotCopy"); } }
        public string CopyToPath { get { return _copyToPath; } set { _copyToPath = value; this.Changed("CopyToPath"); } }     

        public ObservableCollection<Model.File> Files
        {
            get
            {
                return _files;
            }

            set
            {
                _files = value;
                this.Changed("Files");
            }
        }

        #endregion

        #endregion

        #region function

        /// <summary>
        /// Takes a snapshot of the drives at construction; drives connected later are not scanned.
        /// </summary>
        private static void ReadingConnectedDrives()
        {
            _connectedDrives = DriveInfo.GetDrives();
        }

        /// <summary>
        /// Opens Explorer on the directory that contains aPath. FileInfo only parses the path, so
        /// the file itself does not have to exist.
        /// </summary>
        private void OpenSelectedFolder(string aPath)
        {
            String folder = new FileInfo(aPath).Directory.FullName;
            System.Diagnostics.Process.Start("explorer.exe", folder);
        }

        #region Background Worker
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The percentage arrives already in the 0 to 100 range, as computed in worker_DoWork.
            ProgressBarProgress = e.ProgressPercentage;
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {            
            // Appends the failures gathered during the run to Files. Files is not cleared
            // beforehand, so rows from earlier runs remain.
            foreach(Model.File file in _tempFileArray)
            {
                Files.Add(file);
            }
            Status = "";
            ProgressBarVisible = false;
            // Error is checked before Cancelled, so an exception rethrown from worker_DoWork is
            // reported even if a stop was requested.
            if (e.Error != null)
            {
                Errors.ShowErrorMessage(e.Error.Message);
            }
            else if (e.Cancelled)
            {
                MessageBox.Show("The copy was stopped.", "Stopped", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("All work is done!\n\nEnjoy!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Runs on a worker thread. It first sums the songs of the checked folders, then copies
        /// each song into a subfolder of CopyToPath that mirrors the folder's place under the
        /// folders directory, counting successes and failures.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {                        
            ProgressBarVisible = true;           
            int countFiles = 0;
            
            // Clears leftovers and resets the counters so each run starts from zero.
            _tempFileArray.Clear();
            ProgressBarProgress = 0;
            CouldNotCopy = 0;
            FilesCopied = 0;
            FilesRead = 0;

            double progress=0.0;
         

            Status = "Preparing operation...";

            // A stop requested before any work marks the run as cancelled without touching any
            // files.
            if (worker.CancellationPending == true)
            {               
                e.Cancel = true;
                return;
            }

            try
            {
                // This first pass totals the songs in checked folders, so progress can be a
                // percentage of all the songs to be read.
                foreach(MyVirtualFolder vFolder in VFolderCollection)
                {
                    if (vFolder.Checked == true)
                    {
                        countFiles = countFiles + vFolder.Songs.Count;
                    }
                }

                foreach(MyVirtualFolder vFolder in VFolderCollection)
                {
                    if (vFolder.Checked == true)
                    {
                        if (worker.CancellationPending == true)
                        {
                            e.Cancel = true;
                            break;
                        }
                        else
                        {
                            // Splits at the first occurrence of the folders name and keeps the
                            // rest. For example, ...\VirtualDJ\folders\Rock\Classics.vdjfolder
                            // gives the target subfolders Rock and then Classics under CopyToPath,
                            // after ".subfolders" is removed and the extension is stripped from
                            // each segment.
                            string[] splittedPath = vFolder.Path.Split(new string[] { virtualFolderName }, 2, StringSplitOptions.None);
                            string copyToFolder="";
                            string[] treeFolders =splittedPath[1].Replace(".subfolders","").Split(Path.DirectorySeparatorChar);
                            copyToFolder = CopyToPath;
                            foreach (string item in treeFolders)
                            {
                                copyToFolder = copyToFolder + Path.DirectorySeparatorChar + item.Replace(virtualFolderExtension, "");
                            }
                            // A target that cannot be created is reported and its songs are
                            // skipped. Those songs are not counted in FilesRead, so progress then
                            // ends below 100.
                            if (CopyToFolderExists(copyToFolder))
                            {
                                foreach (VirtualFolderSong song in vFolder.Songs)
                                {
                                    #region Copy operation
                                    // This break leaves only the song loop; the folder loop stops
                                    // at the next checked folder when it sees the pending
                                    // cancellation.
                                    if (worker.CancellationPending == true)
                                    {
                                        e.Cancel = true;
                                        break;
                                    }
                                    else
                                    {
                                        FilesRead = FilesRead + 1;
                                        // Integer division happens before the assignment to
                                        // double: 3 songs read of 8 gives 300 / 8 = 37, not 37.5.
                                        // countFiles cannot be zero here, because this song was
                                        // counted in the first pass.
                                        progress = (FilesRead * 100) / countFiles;
                                        worker.ReportProgress(Convert.ToInt16(progress));
                                       
                                        // A missing source is recorded as a failure instead of
                                        // thrown, so the run carries on.
                                        if (System.IO.File.Exists(song.path))
                                        {
                                            try
                                            {
                                                Status = "Copying: " + Path.GetFileName(song.path);
                                                // File.Copy without overwrite throws IOException
                                                // when the target name already exists. That case,
                                                // and every other IOException, is recorded under the
                                                // already-exists label.
                                                System.IO.File.Copy(song.path, copyToFolder + Path.DirectorySeparatorChar + Path.GetFileName(song.path));
                                                FilesCopied = FilesCopied + 1;
                                            }
                                            catch (UnauthorizedAccessException uaEx)
                                            {
                                                _tempFileArray.Add(new Model.File(song.path, "Unauthorised Access.", uaEx.Message));
                                                CouldNotCopy = CouldNotCopy + 1;
                                            }
                                            catch (IOException ioEx)
                                            {
                                                _tempFileArray.Add(new Model.File(song.path, "File already exists.", ioEx.Message));
                                                CouldNotCopy = CouldNotCopy + 1;
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other failure is recorded with its message,
                                                // and the loop moves on to the next song.
                                                _tempFileArray.Add(new Model.File(song.path, "Unknown Reason", ex.Message));
                                                CouldNotCopy = CouldNotCopy + 1;
                                            } 
                                        }
                                        else
                                        {
                                            _tempFileArray.Add(new Model.File(song.path, "File doesn't exist.", new FileNotFoundException().Message));
                                            CouldNotCopy = CouldNotCopy + 1;
                                        }
                                    }
                                    #endregion
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrown so that BackgroundWorker hands it to worker_RunWorkerCompleted as
                // e.Error.
                throw ex;
            }            
        }

        #endregion

        /// <summary>
        /// Returns true when aPath exists or can be created, including any missing parent folders.
        /// On failure it shows the error and returns false, and callers then skip the copy.
        /// </summary>
        private bool CopyToFolderExists(string aPath)
        {
            if (Directory.Exists(aPath))
            {
                return true;
            }
            else
            {
                try
                {
                    Directory.CreateDirectory(aPath);
                    return true;
                }
                catch (Exception exc)
                {
                    Errors.ShowErrorMessage(exc.Message);
                    return false;
                }                
            }
        }

        #region Looking for vFolders
        /// <summary>
        /// Collects candidate folders directories, then scans them. On the drive holding the system
        /// folder it looks under the user's Personal folder plus VirtualDJ; on every other drive it
        /// looks under the drive root's VirtualDJ folder.
        /// </summary>
        private void getVFolders()
        {           
            string userVFolderSearchPath;
            
            foreach (DriveInfo drive in _connectedDrives)
            {
                // GetPathRoot of the system folder gives, for example, C:\, which matches the
                // DriveInfo.Name of the system drive.
                if (drive.Name == Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)))
                {
                    userVFolderSearchPath = userPath + Path.DirectorySeparatorChar + virtualFolderName     ;
                    if (Directory.Exists(userVFolderSearchPath))
                    {
                        _vFolderFolderPaths.Add(userVFolderSearchPath);                        
                    }
                }
                else 
                {
                    if (Directory.Exists(drive.Name + Path.DirectorySeparatorChar + vdjFolderName + Path.DirectorySeparatorChar + virtualFolderName))
                    {
                        // Only paths that exist are added to the scan list.
                        _vFolderFolderPaths.Add(drive.RootDirectory.ToString() + Path.DirectorySeparatorChar + vdjFolderName + Path.DirectorySeparatorChar + virtualFolderName);                        
                    }
                }
            }

            #region read vFolders
            try
            {
                // A failure anywhere in the scan ends it. Folders already read stay in the
                // collection, and the error is shown.
                ReadVFolders();
            }
            catch (Exception e)
            {
                MessageBox.Show((e.InnerException ?? e).Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }            
            #endregion
        }

        /// <summary>
        /// Recursively visits targetDirectory and all its subdirectories. Each file with exactly
        /// the .vdjfolder extension goes to ProcessFile unless its path contains either library
        /// name. A directory that cannot be read throws out of the whole scan.
        /// </summary>
        public static void ProcessDirectory(string targetDirectory)
        {            
                        
            string[] fileEntries = Directory.GetFiles(targetDirectory);
            
            foreach (string filePath in fileEntries)
            {
                if ((Path.GetExtension(filePath) == virtualFolderExtension) && (filePath.Contains(myLibrary) == false) && (filePath.Contains(myLibraryGer) == false)) ProcessFile(filePath);
            }

            string[] subdirectoryEntries = Directory.GetDirectories(targetDirectory);

            foreach (string subdirectory in subdirectoryEntries)
                ProcessDirectory(subdirectory);                        
        }
        
        /// <summary>
        /// Reads one folder file as XML into VirtualFolder and files its songs under the file's
        /// name. Any failure, such as malformed XML, is swallowed so the scan continues with the
        /// next file.
        /// </summary>
        public static void ProcessFile(string path)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // Turns off character checking so that characters not allowed in XML do not stop
                // the read.
                settings.CheckCharacters = false;

                XmlSerializer deserializer = new XmlSerializer(typeof(VirtualFolder));

                VirtualFolder virtualFolder;

                using (XmlReader reader = XmlReader.Create(path, settings))
                {
                    virtualFolder = (VirtualFolder)deserializer.Deserialize(reader);
                }
                
                var vFolder = new Model.MyVirtualFolder();
                // The name comes from the file name alone, so Rock.vdjfolder in two different
                // directories maps to a single entry.
                vFolder.Name = Path.GetFileNameWithoutExtension(path);
                vFolder.Path = path;
                
                // This is a lazy query, evaluated again by both Count and First against the same
                // collection.
                var vFolders = vFolderCollection
                    .Where(x => x.Name == vFolder.Name);

                if (vFolders.Count() > 0)
                { 
                    //Virtual folder already exisiting
                    //Take songs and put it to the existing folder
                    foreach (VirtualFolderSong song in virtualFolder.song)
                    {
                        // Merged songs join the first matching folder, whose Path stays that of
                        // the first file read.
                        vFolders.First().Songs.Add(song);
                    }
                }
                else
                {                    
                    //new virtual folder
                    foreach (VirtualFolderSong song in virtualFolder.song)
                    {
                        vFolder.Songs.Add(song);
                    }

                    vFolderCollection.Add(vFolder);
                }

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Scans each collected root in order and rethrows any failure to getVFolders, which
        /// reports it.
        /// </summary>
        private static void ReadVFolders()
        {
            try
            {               
                foreach (string path in _vFolderFolderPaths)
                {
                    ProcessDirectory(path);                   
                }                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Dialogs
        /// <summary>
        /// Starts in the user's Personal folder. On OK it stores the chosen path, which Start's
        /// check requires, and records that path's root drive name.
        /// </summary>
        void OpenCopyToFolderDialog()
        {
            FolderBrowserDialogEx ofd = new FolderBrowserDialogEx();
            
            ofd.Description = "Select the folder to copy the files to";
            ofd.ShowNewFolderButton = true;
            ofd.ShowEditBox = true;            
            ofd.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            ofd.ShowFullPathInEditBox = true;

            DialogResult result = ofd.ShowDialog();

            if (result == DialogResult.OK)
            {
                CopyToPath = ofd.SelectedPath;
                DirectoryInfo copyToDirectory = new DirectoryInfo(CopyToPath);
                _copyToDrive = copyToDirectory.Root.Name;
            }
        }                
        #endregion

        #region command functions

        #region Exit Action
        bool OnCanExitExecute(object obj) { return true; }
        void OnExitExecuted(object obj) { Application.Current.Shutdown(); }
        #endregion

        #region Open Playlist
        bool OnCanOpenPlaylistExecute(object obj)
        {
            return !worker.IsBusy;
        }
        #endregion

        #region Stop Action
        bool OnCanStopExecute(object obj)
        {
            // Stop is available only while a run is in progress. CancelAsync only sets a flag,
            // which worker_DoWork polls before each folder and each song.
            return worker.IsBusy;
        }
        void OnStopExecuted(object obj)
        {
            worker.CancelAsync();
        }
        #endregion

        #region Start Action
        bool OnCanStartExecute(object obj) 
        { 
            // Start needs an idle worker and a non-blank target path.
            return !worker.IsBusy && !String.IsNullOrWhiteSpace(CopyToPath); 
        }

        void OnStartExecuted(object obj)
        {
            // Creates the target root before the worker starts, so a bad path is reported up
            // front; if it cannot be created, nothing runs.
            if (CopyToFolderExists(CopyToPath))
            {
                _tempFileArray.Clear();
                worker.RunWorkerAsync();
            }
        }

        #endregion

        #region Copy to Folder
        bool OnCanCopyToFolderExecute(object obj)
        {
            return !worker.IsBusy;
        }

        void OnCopyToFolderExecuted(object obj)
        {
            OpenCopyToFolderDialog();
        }
        #endregion

        #region Open Folder
        bool OnCanOpenFolder(object obj)
        {
            // Enabled only while SelectedFile is set, because OpenSelectedFolder reads its Path.
            if (SelectedFile == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        void OnOpenFolderExecuted(object obj)
        {
            OpenSelectedFolder(SelectedFile.Path);
        }
        #endregion

        #endregion

        #endregion
      
        #region variables
        /// <summary>
        /// The Personal folder plus VirtualDJ; this is searched on the system drive instead of the
        /// drive root.
        /// </summary>
        static string userPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + vdjFolderName;

        /// <summary>
        /// ProcessDirectory skips any path containing either library name.
        /// </summary>
        const string myLibraryGer = "Meine Musik Kollektion";
        const string myLibrary = "My Library";
        const string vdjFolderName = "VirtualDJ";
        /// <summary>
        /// Name of the directory that holds folder files. worker_DoWork also splits paths at its
        /// first occurrence.
        /// </summary>
        const string virtualFolderName = "folders";
        const string virtualFolderExtension = ".vdjfolder";
        
        #endregion

    }
}
