using System.Collections.Generic;
using FileSystems.Disks;
using GalaSoft.MvvmLight;

namespace FileRecovery.ViewModels
{
    /// <summary>
    /// One drive in the drive list, with the results of its last scan.
    /// </summary>
    public class DiskItemViewModel : ViewModelBase
    {
        public Disk ThisDisk { get; set; }
        public List<DeletedFileItemViewModel> DeletedFileList { get; set; } = new List<DeletedFileItemViewModel>();
    }
}
