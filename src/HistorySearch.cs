using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace WG_Communication_Server
{
    #region // search function

    /// <summary>
    /// Searches the history log files on a background thread. Each matching line is sent through
    /// OnResultReturn, and OnEndSearch fires once all files have been read.
    /// </summary>
    internal class HistorySearch
    {
        #region // public event declare

        public delegate void ReturnResultHandle(String res);
        public event ReturnResultHandle OnResultReturn;     //Entry for caller used to receive the search result.
        public event ReturnResultHandle OnEndSearch;        //Entry for caller used to end the searh.

        #endregion // public event declare

        #region // public variable

        public String Error_Msg
        {
            get { return err_msg; }
        }
        #endregion // public variable

        #region // class construct
        public HistorySearch()
        {
            m_Pattern = new SearchPattern();
            SearchDir = new List<string>();
        }

        public HistorySearch(String dir)
        {
            search_dir = dir;
            m_Pattern = new SearchPattern();
            SearchDir = new List<string>();
        }

        #endregion // class construct

        #region // public Method 

        /// <summary>
        /// Set the searching content for searching history.
        /// </summary>
        /// <param name="pattern1">
        /// A string pattern represented like that "USR,Y,M,D,Y1,M1,D1".
        /// With "USR" as the account name, "Y,M,D" as the compared time start, 
        /// "Y1,M1,D1" as the compared time end,
        /// time data will be set to zero if you want to search the whole time set.
        /// </param>
        public void SearchOption(String pattern1, bool mode)
        {
            // Only the name is given, or the name plus all six date fields. With more than two
            // fields, indexes 1 to 6 must all exist and be numbers, or an exception is thrown on
            // the caller's thread before the search starts.
            String[] pattern = pattern1.Split(',');
            m_Pattern.Name_Pattern = pattern[0];                //Extract account name            
            _search_mode = mode;
            Thread tid = new Thread(StartSearch);               //Create a new thread for searching
            if (pattern.Length > 2)
            {
                m_Pattern.Year1 = Convert.ToInt32(pattern[1]);        
                m_Pattern.Month1 = Convert.ToInt32(pattern[2]);
                m_Pattern.Day1 = Convert.ToInt32(pattern[3]);
                m_Pattern.Year2 = Convert.ToInt32(pattern[4]);
                m_Pattern.Month2 = Convert.ToInt32(pattern[5]);
                m_Pattern.Day2 = Convert.ToInt32(pattern[6]);
            }
            // Background thread, so an unfinished search does not keep the process alive on exit.
            tid.IsBackground = true;
            tid.Start();
        }
        #endregion // public Method

        #region // private variable
        private String search_dir = ".\\History";   //Histort file directory.
        private bool _search_mode;

        //Pattern
        SearchPattern m_Pattern;
        /// <summary>
        /// Filled by the search thread in GetSearchDir and then read by it; a second SearchOption
        /// call while a search runs would use the same list.
        /// </summary>
        List<String> SearchDir;   //Share variable between different thread
        int[] MonthDays = new [] {31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};
        String err_msg;     //Error messgae.

        #endregion // private variable

        #region // private Method 

        //Search in a new thread
        private void StartSearch()
        {
            bool dir_found = GetSearchDir();
            if (!dir_found)
            {
                // When this early return is taken, OnEndSearch never fires, so the caller only
                // sees the error through Error_Msg.
                err_msg = " directory \"Histort\" not exist";
                return;
            }
            for (int i = 0; i < SearchDir.Count; i++)
            {
                string[] res = null;
                string[] date = null;
                FileStream f = new FileStream(SearchDir[i], FileMode.Open);
                StreamReader fstr = new StreamReader(f);
                while (!fstr.EndOfStream)
                {
                    string line = fstr.ReadLine();
                    try
                    {
                        // A line must have at least three comma-separated fields, the first being
                        // a date with '/' parts, with the day as the third part, for example
                        // "2024/5/17,...,user". Lines that do not fit are skipped by the empty
                        // catch.
                        res = line.Split(',');
                        date = res[0].Split('/');
                        Int32 curDay = Convert.ToInt32(date[0]) * 10000 + Convert.ToInt32(date[1]) * 100 + Convert.ToInt32(date[2]);
                        if (res[2] == m_Pattern.Name_Pattern)
                        {
                            // A zero Day2 means no range is set, and every line for the user is
                            // returned. Otherwise the whole date (year, month, day) is checked
                            // against Year1/Month1/Day1 to Year2/Month2/Day2.
                            if (m_Pattern.Day2 == 0)
                            {
                                // Handlers must be attached before the search starts; a null event
                                // throws, and the empty catch then skips that line silently.
                                OnResultReturn(line);
                            }
                            else
                            {
                                if (curDay >= m_Pattern.Year1 * 10000 + m_Pattern.Month1 * 100 + m_Pattern.Day1 &&
                                    curDay <= m_Pattern.Year2 * 10000 + m_Pattern.Month2 * 100 + m_Pattern.Day2)
                                {
                                    OnResultReturn(line);
                                }
                            }
                        }
                    }
                    catch { }
                }
                fstr.Close();
                f.Close();
            }
            OnEndSearch("");
        }

        private bool GetSearchDir() {
            if (!Directory.Exists(search_dir))
                return false;
            string[] year_dir = Directory.GetDirectories(search_dir);
            if (year_dir.Length == 0)
                return false;
            SearchDir.Clear();
            // This temp file is searched first. It is added without checking it exists, so if it
            // is missing, opening it throws on the search thread.
            SearchDir.Add(".\\tmphis.txt");
            for (int i = 0; i < year_dir.Length; i++)
            {
                // The expected layout is History\<year>\<month>\*.txt, three levels deep.
                string[] month_dir = Directory.GetDirectories(year_dir[i]);
                if (month_dir.Length == 0) continue;
                for (int j = 0; j < month_dir.Length; j++)
                {
                    string[] his_files = Directory.GetFiles(month_dir[j], "*.txt");
                    if (his_files.Length == 0) continue;
                    for (int z = 0; z < his_files.Length; z++)
                    {
                        string name = Path.GetFileName(his_files[z]);
                        if (IsSearchHisFile(name))
                        {
                            SearchDir.Add(his_files[z]);
                        }
                    }
                } 
            }
            return true;
        }

        private bool IsSearchHisFile(string filename) {
            string[] fullName = filename.Split('-');
            // Only file names with at least two '-' count as history files, for example
            // "a-b-c.txt".
            if (fullName.Length < 3)
                return false;
            return true;
        }
        #endregion // private method
    }
    #endregion // search function
}
