// A plain stand-in for the SimpleDiskUtils plugin: free space of the drive that holds the app's data folder.
using System;
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        /// <summary>Free megabytes; internal and external storage are the same drive here.</summary>
        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            var drive = new DriveInfo(Path.GetFullPath(string.IsNullOrEmpty(Application.persistentDataPath) ? "." : Application.persistentDataPath));
            return (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / (1024 * 1024));
        }
    }
}
