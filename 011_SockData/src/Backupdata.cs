/*
 * A plain holder describing one backup; every value, including Size, is kept as text.
 */
namespace SockData
{
    public class Backupdata
    {
        public string BackupName { get; set; }
        public string Data { get; set; }
        public string Size { get; set; }
        public string FullPath { get; set; }
    }
}
