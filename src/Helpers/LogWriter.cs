using System;
using System.IO;

namespace DaldaNor.Helpers
{
    /// <summary>
    /// Appends one dated line to LocalApplicationData/log.txt, the file that LogPage shows.
    /// </summary>
    public class LogWriter
    {
        public LogWriter(string strMessage)
        {
            try
            {
                string strPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "log.txt");
                File.AppendAllText(strPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strMessage + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
