/*
 * Moves buffered log lines from .\tmphis.txt into history files under .\History\ that are sorted
 * by year and month, with one file per month or per day as RecordByDay selects. The constructor
 * makes the folders, today's history file and the buffer file. checkHisFile is called repeatedly.
 * It makes a new date folder when the day changes. Once an hour or more has passed since the last
 * move, it copies the buffer into .\History\tmphis.txt, empties the buffer and starts a background
 * thread. That thread appends each copied line to the history file named by the line's date and
 * then deletes the copy. checkHisWhileopen does the same move once at startup, if the buffer still
 * holds data.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;

namespace WG_Communication_Server
{
    /// <summary>
    /// 將即時資料放到歷史檔的執行緒
    /// </summary>
    class HistoryDataMov
    {
        
        /// <summary>
        /// Moment of the last move, kept as ticks; checkHisFile measures the hour against it.
        /// </summary>
        private TimeSpan LastMoveTime;
        private TimeSpan NextTime;                      //下一個發生事件時的時間
        /// <summary>
        /// Chooses per-day names (History-Y-M-D.txt) or per-month names (History-Y-M.txt); both
        /// CreateDirByDate and the move thread read it.
        /// </summary>
        private bool _recordbyday = false;
        public bool RecordByDay
        {
            get
            {
                return _recordbyday;
            }
            set
            {
                _recordbyday = value;
            }
        }
        /// <summary>
        /// Relative path, so it resolves against the process working directory.
        /// </summary>
        private string rootdir = @".\History\";                 //歷史檔放置資料夾
        private DateTime curr_Date;                             //目前的日期
        /// <summary>
        /// Holds only the most recently started move thread; each move replaces it.
        /// </summary>
        private Thread th_movData;                              //搬移紀錄的執行緒

        /// <summary>
        /// 建構方法,將目前的時間儲存下來
        /// </summary>
        public HistoryDataMov(bool recordtype)
        {
            curr_Date = DateTime.Now;
            //current time
            LastMoveTime = new TimeSpan(curr_Date.Ticks);
            // Set before CreateDirByDate below, because that call reads it to pick the file name.
            _recordbyday = recordtype;
            if (!Directory.Exists(rootdir))
            {
                Directory.CreateDirectory(rootdir);
            }
            CreateDirByDate(curr_Date);
            // Makes sure the buffer exists, so the FileInfo length check in checkHisWhileopen has
            // a file to read.
            if (!File.Exists(@".\tmphis.txt"))
            {
                File.Create(@".\tmphis.txt").Close();
            }

        }//constructor

        /// <summary>
        /// 檢查Log檔案,若是大於一個小時則trigger搬移紀錄的執行緒
        /// </summary>
        public bool checkHisFile()
        {
            //設定下一事件時間
            NextTime = new TimeSpan(DateTime.Now.Ticks);
            //計算時間差
            TimeSpan duration = NextTime.Subtract(LastMoveTime).Duration();

            //檢查年月日
            DateTime dt = DateTime.Now;
            // On a new calendar day, the year, month and file for that day are made ahead of time.
            if (dt.Date != curr_Date.Date)
            {
                curr_Date = dt;
                CreateDirByDate(curr_Date);
            }
            // Uses the Hours component of the elapsed span, e.g. 90 minutes gives 1 and triggers a
            // move, while 30 minutes gives 0 and returns false.
            if (duration.Hours >= 1)
            {
                // Updated before the copy is tried, so after a failed copy the next attempt waits
                // another full hour.
                LastMoveTime = NextTime;
                try
                {
                    // The copy overwrites any earlier copy. Recreating the buffer then empties it,
                    // so new lines start fresh while the thread works on the copy.
                    File.Copy(@".\tmphis.txt", rootdir + @"tmphis.txt",true);
                    File.Create(@".\tmphis.txt").Close();
                }
                catch
                {
                    // No thread is started when copying or emptying fails.
                    return false;
                }
                th_movData = new Thread(new ThreadStart(this.ThreadDataMove));
                th_movData.IsBackground = true;
                th_movData.Start();
            }
            else
                return false;
            // True means a move thread was started.
            return true;
        }//function

        /// <summary>
        /// 程式剛啟動時，檢查歷史檔是否有殘存檔案
        /// </summary>
        public void checkHisWhileopen()
        {
            try
            {
                FileInfo fi = new FileInfo(@".\tmphis.txt");
                // A missing buffer makes this throw, and the empty catch below swallows it; an
                // empty buffer starts no move.
                if (fi.Length > 0)
                {
                    File.Copy(@".\tmphis.txt", 
                        rootdir + @"tmphis.txt", true);
                    File.Create(@".\tmphis.txt").Close();
                    th_movData = new Thread(new ThreadStart(this.ThreadDataMove));
                    th_movData.IsBackground = true;
                    th_movData.Start();
                }
            }
            catch
            { ; }
        }

        /// <summary>
        /// 將資料搬移到相對的歷史紀錄
        /// </summary>
        private void ThreadDataMove()
        {
            //宣告檔案路徑
            string path = rootdir + @"tmphis.txt";

            string line;                    //紀錄目前的紀錄檔
            string last_path = "";
            // Reads the copy made by checkHisFile or checkHisWhileopen, not the live buffer.
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            StreamReader sr = new StreamReader(fs);//讀檔案
            FileStream fs2 = null;
            StreamWriter sw = null;

            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();
                // Lines without a year/month/day prefix give null and are dropped.
                string line_path = analyze_CreateDir(line);
                if (line_path == null)
                    continue;
                // One writer stays open while consecutive lines share a target. A change of target
                // closes it and reopens the new file in Append mode. E.g. lines for days D1, D1
                // and D2 open the D1 file once and the D2 file once.
                if (last_path != line_path)
                {
                    if (sw != null)
                    {
                        sw.Close();
                        fs2.Close();
                    }
                    fs2 = new FileStream(line_path, FileMode.Append, FileAccess.Write);
                    sw = new StreamWriter(fs2);
                    sw.WriteLine(line);
                }
                else
                    sw.WriteLine(line);
                last_path = line_path;
            }
            if (sw != null)
            {
                sw.Close();
                fs2.Close();
            }
            sr.Close();
            fs.Close();
            // Deleted only after every line has been written, so the next move copies onto a free
            // path.
            File.Delete(path);			
        }
        /// <summary>
        /// 解析紀錄檔,決定檔案該放置的歷史路徑
        /// </summary>
        private string analyze_CreateDir(string logstring)
        {
            string logpath = null;       //紀錄檔放置的歷史路徑
            string[] strL, strP;
            string root, path;
            // Only the text before the first comma is used as the date.
            strL = logstring.Split(',');    //解析第一個字串，因為第一個字串包含時間 
            strP = strL[0].Split('/');      //解析第一個字串中的yyyy/mm/dd
            // A blank line, or one whose first field is no year/month/day date, has no history
            // file: null is returned, no folder is made, and the caller skips the line.
            if (strP.Length < 3)
                return null;
            // Builds .\History\Y\ and then .\History\Y\M\, creating each folder if it is absent.
            // E.g. "Y/M/D ..." leads to .\History\Y\M\History-Y-M-D.txt in per-day mode. The day
            // piece is everything after the second slash in the first field.
            root = rootdir + strP[0] + @"\";
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }
            root = root + strP[1] + @"\";
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }

            if (_recordbyday)
            {
                path = "History-" + strP[0] + "-" + strP[1] + "-" +
                            strP[2] + ".txt";
                logpath = root + path;
            }
            else
            {
                path = "History-" + strP[0] + "-" + strP[1] + ".txt";
                logpath = root + path;
            }

            //若檔案不存在,則建立檔案
            if (!File.Exists(logpath))
            {
                // A new history file starts with its own file name as a header line, the same
                // header that CreateDirByDate writes.
                FileStream fs = File.Create(logpath);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(path);
                sw.Close();
                fs.Close();
            }
            return logpath;
        }//function

        /// <summary>
        /// 選擇一個日期，產生歷史紀錄位置 //since 07/12/17
        /// </summary>
        public void CreateDirByDate()
        {
            // Public entry that prepares the folder and file for the current moment.
            CreateDirByDate(DateTime.Now);
        }

        /// <summary>
        /// 選擇一個日期，產生歷史紀錄位置 //since 07/12/17
        /// </summary>
        private void CreateDirByDate(DateTime time)
        {
            string logpath = "";       //紀錄檔放置的歷史路徑

            // Folder names come from the unpadded year and month numbers of the given time.
            logpath = rootdir + time.Year.ToString() + @"\";
            if (!Directory.Exists(logpath))
            {
                Directory.CreateDirectory(logpath);
            }
            logpath = rootdir + time.Year.ToString() + @"\"
                + time.Month.ToString() + @"\";
            if (!Directory.Exists(logpath))
            {
                Directory.CreateDirectory(logpath);
            }
            if (_recordbyday)
            {
                logpath = logpath + "History-" + time.Year.ToString() + "-" + time.Month.ToString() + "-" +
                            time.Day.ToString() + ".txt";
            }
            else
            {
                logpath = logpath + "History-" + time.Year.ToString() + "-" + time.Month.ToString() + ".txt";
            }

            //若檔案不存在,則建立檔案
            if (!File.Exists(logpath))
            {
                FileStream fs = File.Create(logpath);
                StreamWriter sw = new StreamWriter(fs);
                string path;
                if (_recordbyday)
                {
                    path = "History-" + time.Year.ToString() + "-" + time.Month.ToString() + "-" +
                                time.Day.ToString() + ".txt";

                }
                else
                {
                    path = "History-" + time.Year.ToString() + "-" + time.Month.ToString() + ".txt";

                }
                // Header line matches the file name, as in analyze_CreateDir.
                sw.WriteLine(path);
                sw.Close();
                fs.Close();
            }
        }//function
    }//class
}//namespace
