namespace WELVAVEX.Utilities.ScanWin.Data_Store
{
    public interface IReports
    {
        /// <summary>
        /// Saves one CSV report per section of the computer model: baseFileName + "-Section.csv"
        /// </summary>
        /// <returns>Number of report files saved</returns>
        int SaveReports(string baseFileName);

        /// <summary>
        /// Saves the contents of each collected file under a folder per computer
        /// </summary>
        /// <returns>Number of files saved</returns>
        int SaveCollectedFiles(string folder);
    }
}
