// Stand-in for the file-system library: the machine's ready drives as volumes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FileSystems.Disks;

namespace FileSystems.FileSystem
{
    public static class DiskLoader
    {
        public static IEnumerable<Disk> LoadLogicalVolumes()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => new Disk(d.RootDirectory.FullName)).ToList();
        }
    }
}
