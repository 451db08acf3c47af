using FileSystems.Interface;
using GalaSoft.MvvmLight;

namespace FileRecovery.ViewModels
{
    /// <summary>
    /// One row of the deleted-file list; ticked rows are restored.
    /// </summary>
    public class DeletedFileItemViewModel : ViewModelBase
    {
        public bool IsCheckedDeleteFile { get; set; }
        public INodeMetadata ThisFile { get; set; }
    }
}
