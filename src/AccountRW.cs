using System;
using System.IO;

namespace WG_Communication_Server
{
    /// <summary>
    /// 讀寫使用者帳號檔,每行一個帳號: name,password,root_dir
    /// </summary>
    public class AccountRW
    {
        public delegate void AccountListUpdateHandle(string[] arr);
        public delegate void EndListUpdateHandle();
        public event AccountListUpdateHandle AddAccountList;     //每讀到一個帳號
        public event EndListUpdateHandle EndAddAccount;          //讀取結束

        private string m_path;

        public AccountRW(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// Raises AddAccountList with the fields of each line of the file, when it exists, then
        /// EndAddAccount. The root folder is the rest of the line, so it may hold commas.
        /// </summary>
        public void LoadAccountList()
        {
            if (File.Exists(m_path))
            {
                foreach (string line in File.ReadAllLines(m_path))
                {
                    string[] arr = line.Split(new char[] { ',' }, 3);
                    if (arr.Length == 3 && AddAccountList != null)
                        AddAccountList(arr);
                }
            }
            if (EndAddAccount != null)
                EndAddAccount();
        }

        /// <summary>
        /// Writes every account of Server.User_AccountList to the file, one a line.
        /// </summary>
        public void WriteAccountList()
        {
            StreamWriter sw = new StreamWriter(m_path, false);
            foreach (User_Account account in Server.User_AccountList)
            {
                sw.WriteLine(account.user_name + "," + account.password + "," + account.root_dir);
            }
            sw.Close();
        }
    }
}
