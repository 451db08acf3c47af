/*
 * Drives a screen for scanning a disk and recovering files from it. On load it fills DiskList from
 * DiskLoader.LoadLogicalVolumes and selects the first entry. StartScanning builds a Scanner for
 * the selected disk and passes this view model to it. The scanner's start, progress and finish
 * events set the Visibility properties, which switch between the home page, the scanning panel and
 * the scanned panel. When a scan finishes, DeletedFileList is copied onto the disk that was
 * scanned, so DiskSelectionChanged can later show those cached results again. StartResume gathers
 * the checked files and gives them to SaveMultipleFiles, which gives each one a unique path and
 * pushes it onto a FileSavingQueue.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using FileRecovery.Classes;
using FileSystems.Disks;
using FileSystems.FileSystem;
using FileSystems.Interface;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Shell;
using MessageBox = System.Windows.MessageBox;

namespace FileRecovery.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        #region Data

        private int progress;
        private Visibility homePageBdVisibility;
        private DiskItemViewModel selectedDisk;
        private DiskItemViewModel scannedDisk;
        /// <summary>
        /// Receives each file to be written; its Finished event opens Explorer, and its Progress
        /// handler does nothing.
        /// </summary>
        public FileSavingQueue _fileSavingQueue;
        /// <summary>
        /// The path given to the latest SaveSingleFile call; FileSavingQueue_Finished selects this
        /// file in Explorer.
        /// </summary>
        private string _mostRecentlySavedFile;

        #endregion

        #region Properties

        /// <summary>
        /// Starts true, becomes false on ScanStarted, and becomes true again on ScanFinished.
        /// </summary>
        public Boolean IsScanned
        {
            get => isScanned;
            set
            {
                isScanned = value;
                RaisePropertyChanged(() => IsScanned);
            }
        }
        
        public int Progress
        {
            get => progress;
            set
            {
                progress = value;
                RaisePropertyChanged(() => Progress);
            }
        }

        /// <summary>
        /// homePageBdVisibility has no initializer, so it starts at default(Visibility), which is
        /// Visible; the home page therefore shows first while the scanner panels start collapsed.
        /// </summary>
        public Visibility HomePageBdVisibility
        {
            get => homePageBdVisibility;
            set
            {
                homePageBdVisibility = value;
                RaisePropertyChanged(() => HomePageBdVisibility);
            }
        }
        public Visibility ScannerViewVisibility
        {
            get => scannerViewVisibility;
            set
            {
                scannerViewVisibility = value;
                RaisePropertyChanged(() => ScannerViewVisibility);
            }
        }
        public Visibility ScanningViewVisibility
        {
            get => scanningViewVisibility;
            set
            {
                scanningViewVisibility = value;
                RaisePropertyChanged(() => ScanningViewVisibility);
            }
        }
        public Visibility ScannedViewVisibility
        {
            get => scannedViewVisibility;
            set
            {
                scannedViewVisibility = value;
                RaisePropertyChanged(() => ScannedViewVisibility);
            }
        }
        public Visibility HasDeletedFilesVisibility
        {
            get => hasDeletedFilesVisibility;
            set
            {
                hasDeletedFilesVisibility = value;
                RaisePropertyChanged(() => HasDeletedFilesVisibility);
            }
        }

        public ObservableCollection<DiskItemViewModel> DiskList { get; set; }
        /// <summary>
        /// The list that is shown on screen. Each DiskItemViewModel also keeps its own
        /// DeletedFileList, which holds the cached copy of results for that disk.
        /// </summary>
        public ObservableCollection<DeletedFileItemViewModel> DeletedFileList { get; set; }
        public DiskItemViewModel SelectedDisk
        {
            get => selectedDisk;
            set
            {
                selectedDisk = value;
                RaisePropertyChanged(() => SelectedDisk);
            }
        }

        #endregion

        #region Commands

        public RelayCommand LoadedCommand { get; private set; }
        public RelayCommand StartScanningCommand { get; private set; }
        public RelayCommand CancelScanningCommand { get; private set; }
        public RelayCommand DiskSelectionChangedCommand { get; private set; }
        public RelayCommand BackCommand { get; private set; }
        public RelayCommand StartResumeCommand { get; private set; }

        #endregion

        /// <summary>
        /// Set only while a scan runs and set to null in ScanFinished, which is why CancelScanning
        /// and the progress handler use ?. on it.
        /// </summary>
        public Scanner ThisScanner { get; set; }

        public MainWindow ThisWindow { get; set; }

        private Boolean isScanned = true;
        private Visibility scannerViewVisibility = Visibility.Collapsed;
        private Visibility scanningViewVisibility = Visibility.Collapsed;
        private Visibility scannedViewVisibility = Visibility.Collapsed;
        private Visibility hasDeletedFilesVisibility = Visibility.Collapsed;
        /// <summary>
        /// The queue's events are subscribed once here, so every batch saved during the view
        /// model's lifetime reports to the same handlers.
        /// </summary>
        public MainWindowViewModel(MainWindow thisWindow)
        {
            ThisWindow = thisWindow;
            DiskList = new ObservableCollection<DiskItemViewModel>();
            DeletedFileList = new ObservableCollection<DeletedFileItemViewModel>();
            LoadedCommand = new RelayCommand(Loaded);
            StartScanningCommand = new RelayCommand(StartScanning);
            CancelScanningCommand = new RelayCommand(CancelScanning);
            DiskSelectionChangedCommand = new RelayCommand(DiskSelectionChanged);
            BackCommand = new RelayCommand(Back);
            StartResumeCommand = new RelayCommand(StartResume);

            _fileSavingQueue = new FileSavingQueue();
            _fileSavingQueue.Finished += FileSavingQueue_Finished;
            _fileSavingQueue.Progress += FileSavingQueue_Progress;
        }

        #region Commands methods

        private void Loaded()
        {
            LoadLogicalDisks();
        }

        /// <summary>
        /// Does nothing if no disk is selected. Both the shown list and the disk's cached list are
        /// cleared first, so a rescan replaces old results instead of adding to them.
        /// </summary>
        private void StartScanning()
        {
            if (SelectedDisk == null)
            {
                return;
            }

            HomePageBdVisibility = Visibility.Collapsed;
            ScannerViewVisibility = Visibility.Visible;
            ScannedViewVisibility = Visibility.Collapsed;
            ScanningViewVisibility = Visibility.Visible;

            DeletedFileList.Clear();
            SelectedDisk?.DeletedFileList?.Clear();
            // ThisDisk must implement IFileSystemStore; otherwise the explicit cast throws
            // InvalidCastException.
            var fileSystem = (IFileSystemStore)SelectedDisk?.ThisDisk;
            // Kept so the results go to this disk even if another one is selected mid-scan.
            scannedDisk = SelectedDisk;
            ThisScanner = new Scanner(fileSystem.ToString(), fileSystem.FS, this);

            // The handlers are attached before StartScan is called, so any event raised from that
            // call reaches them.
            ThisScanner.ProgressUpdated += ThisScanner_ProgressUpdated;
            ThisScanner.ScanStarted += ThisScanner_ScanStarted;
            ThisScanner.ScanFinished += ThisScanner_ScanFinished;

            ThisScanner.StartScan();
        }

        private void FileSavingQueue_Progress(string status, double progress)
        {
        }

        /// <summary>
        /// Passes /select to Explorer so the last queued path is highlighted. Any exception from
        /// starting Explorer is caught and ignored.
        /// </summary>
        private void FileSavingQueue_Finished()
        {
            if (!string.IsNullOrEmpty(_mostRecentlySavedFile))
            {
                try
                {
                    System.Diagnostics.Process.Start("explorer.exe", $"/select, \"{_mostRecentlySavedFile}\"");
                }
                catch (Exception e)
                {
                    
                }
            }
        }

        private void CancelScanning()
        {
            ThisScanner?.CancelScan();
        }

        /// <summary>
        /// Expects SelectedDisk to be set. If the disk has cached results, they are copied into the
        /// shown list and the scanned panel appears; otherwise the home page returns. A disk whose
        /// scan found nothing also counts as having no results.
        /// </summary>
        private void DiskSelectionChanged()
        {
            DeletedFileList.Clear();

            if (SelectedDisk.DeletedFileList.Count > 0)
            {
                HomePageBdVisibility = Visibility.Collapsed;
                ScannerViewVisibility = Visibility.Visible;
                ScannedViewVisibility = Visibility.Visible;
                ScanningViewVisibility = Visibility.Collapsed;
                HasDeletedFilesVisibility = Visibility.Visible;

                // Items are added to the existing ObservableCollection instead of replacing it, so
                // bindings to DeletedFileList stay attached.
                SelectedDisk.DeletedFileList.ForEach(file => DeletedFileList.Add(file));
            }
            else
            {
                HomePageBdVisibility = Visibility.Visible;
                ScannerViewVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Cancels any running scan, then clears the selected disk's cached results as well as the
        /// shown list, so choosing this disk again later shows the home page.
        /// </summary>
        private void Back()
        {
            CancelScanning();

            DeletedFileList.Clear();
            SelectedDisk.DeletedFileList.Clear();

            HomePageBdVisibility = Visibility.Visible;
            ScannerViewVisibility = Visibility.Collapsed;
        }

        private void StartResume()
        {
            // Get to be saved files
            var filesToBeSaved = DeletedFileList.Where(f => f.IsCheckedDeleteFile).ToList();
            if (filesToBeSaved.Count == 0)
            {
                return;
            }

            // Files rated Medium or Low are counted here and trigger the warning dialog.
            int potentiallyCorruptedFiles = filesToBeSaved.Count(f => f.ThisFile.ChanceOfRecovery == FileSystems.FileSystem.FileRecoveryStatus.Medium || f.ThisFile.ChanceOfRecovery == FileSystems.FileSystem.FileRecoveryStatus.Low);
            
            // DialogResult is a bool?, so only an explicit false stops the save; a null result
            // goes on to the folder picker.
            if (potentiallyCorruptedFiles > 0)
            {
                // show dialog
                var dialog = new HintWindow(LanguageHelper.GetValue("Hint1"))
                {
                    Owner = ThisWindow
                };
                dialog.ShowDialog();
                if (dialog.DialogResult == false)
                {
                    return;
                }
            }

            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // Nothing is saved unless the folder dialog returns OK.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var toBeSaved = new List<IFileSystemNode>();
                foreach (var file in filesToBeSaved)
                {
                    // Items with no underlying file are skipped.
                    if (file.ThisFile != null)
                        toBeSaved.Add(file.ThisFile.GetFileSystemNode());
                }

                SaveMultipleFiles(toBeSaved, folderBrowserDialog.SelectedPath);
            }
        }

        #endregion

        /// <summary>
        /// Results are stored on scannedDisk, not on SelectedDisk, so they reach the disk that was
        /// actually scanned. They are stored as a new List, so clearing DeletedFileList later does
        /// not empty the cached copy.
        /// </summary>
        private void ThisScanner_ScanFinished(object sender, EventArgs e)
        {
            ScannedViewVisibility = Visibility.Visible;
            ScanningViewVisibility = Visibility.Collapsed;
            Progress = 0;
            ThisScanner = null;
            scannedDisk.DeletedFileList = new List<DeletedFileItemViewModel>(DeletedFileList);

            HasDeletedFilesVisibility = DeletedFileList.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            IsScanned = true;
        }

        private void ThisScanner_ScanStarted(object sender, EventArgs e)
        {
            ScanningViewVisibility = Visibility.Visible;
            IsScanned = false;
        }

        private void ThisScanner_ProgressUpdated(object sender, EventArgs e)
        {
            try
            {
                // The scanner's value is multiplied by 100 and truncated by the int cast; for
                // example 0.375 gives 37. If ThisScanner is null, the nullable product is null and
                // the cast throws InvalidOperationException, which is caught below.
                Progress = (int)(ThisScanner?.Progress * 100);
            }
            catch (InvalidOperationException exception)
            {
                Console.WriteLine(exception);
            }
        }

        /// <summary>
        /// Wraps each logical volume in a DiskItemViewModel. With no volumes, nothing is selected,
        /// and StartScanning then returns at once.
        /// </summary>
        private void LoadLogicalDisks()
        {
            // Add the disks
            foreach (Disk disk in FileSystems.FileSystem.DiskLoader.LoadLogicalVolumes())
            {
                DiskItemViewModel diskItem = new DiskItemViewModel();
                diskItem.ThisDisk = disk;
                DiskList.Add(diskItem);
            }

            if (DiskList.Count > 0)
            {
                SelectedDisk = DiskList[0];
            }
        }
        /// <summary>
        /// Names are made valid first. Clashes with files already on disk or queued in this batch
        /// get " (n)" added before the extension; for example a.txt becomes a (1).txt, then a (2).txt.
        /// </summary>
        public void SaveMultipleFiles(IEnumerable<IFileSystemNode> nodes, string folderPath)
        {
            // Paths are compared ignoring case, so A.txt and a.txt in the same batch count as a
            // clash.
            var queuedPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var node in nodes)
            {
                var fileName = PathUtils.MakeFileNameValid(node.Name);
                var outputPath = Path.Combine(folderPath, fileName);

                // Prevent files from overwriting each other, if there is more than
                // one into the same place on the disk.
                if (File.Exists(outputPath) || queuedPaths.Contains(outputPath))
                {
                    // Each candidate name is built from the original outputPath, so suffixes do
                    // not stack: if a.txt and a (1).txt are both taken, the next tried is a
                    // (2).txt, not a (1) (1).txt.
                    var counter = 1;
                    string newPath;
                    do
                    {
                        newPath = Path.Combine(Path.GetDirectoryName(outputPath),
                            $"{Path.GetFileNameWithoutExtension(outputPath)} ({counter}){Path.GetExtension(outputPath)}");
                        counter++;
                    } while (File.Exists(newPath) || queuedPaths.Contains(newPath));

                    outputPath = newPath;
                }
                // The path is recorded even when there was no clash, so a later node with the same
                // name gets renamed.
                queuedPaths.Add(outputPath);

                SaveSingleFile(node, outputPath);
            }
        }
        public void SaveSingleFile(IFileSystemNode node, string filePath)
        { 
            // Only the latest path is kept; earlier ones are overwritten as each file is queued.
            _mostRecentlySavedFile = filePath;
            _fileSavingQueue.Push(filePath, node);
        }
    }
}
