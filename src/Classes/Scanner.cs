using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using FileRecovery.ViewModels;
using FileSystems.Interface;

namespace FileRecovery.Classes
{
    /// <summary>
    /// Lists one volume's deleted files on a background thread into the view model's
    /// DeletedFileList.
    /// </summary>
    public class Scanner
    {
        private readonly IFileSystem _fileSystem;
        private readonly MainWindowViewModel _viewModel;
        private volatile bool _cancelled;

        public event EventHandler ScanStarted;
        public event EventHandler ProgressUpdated;
        public event EventHandler ScanFinished;

        /// <summary>
        /// From 0 to 1: the share of the deleted files listed so far.
        /// </summary>
        public double Progress { get; private set; }

        public Scanner(string diskName, IFileSystem fileSystem, MainWindowViewModel viewModel)
        {
            _fileSystem = fileSystem;
            _viewModel = viewModel;
        }

        public void StartScan()
        {
            ScanStarted?.Invoke(this, EventArgs.Empty);
            var dispatcher = Application.Current.Dispatcher;
            Task.Run(() =>
            {
                var files = _fileSystem.GetDeletedFiles().ToList();
                var done = 0;
                foreach (var file in files)
                {
                    if (_cancelled)
                    {
                        break;
                    }
                    // Checked again on the UI thread, so nothing is added after CancelScan.
                    dispatcher.Invoke(() =>
                    {
                        if (_cancelled)
                        {
                            return;
                        }
                        _viewModel.DeletedFileList.Add(new DeletedFileItemViewModel { ThisFile = file });
                        Progress = (double)++done / files.Count;
                        ProgressUpdated?.Invoke(this, EventArgs.Empty);
                    });
                }
                dispatcher.Invoke(() => ScanFinished?.Invoke(this, EventArgs.Empty));
            });
        }

        public void CancelScan()
        {
            _cancelled = true;
        }
    }
}
