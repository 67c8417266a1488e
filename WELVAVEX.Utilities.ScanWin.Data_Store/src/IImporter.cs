namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public interface IImporter
    {
        /// <summary>
        /// Merges every data store found in the folder into the data store (the newer scan of a computer wins)
        /// </summary>
        /// <param name="path">folder holding data store files</param>
        /// <returns>Number of computers added or updated</returns>
        int ImportFromFolder(string path);
    }
}
