using System;

namespace WG_Communication_Server
{
    /// <summary>
    /// 將Server端產生的訊息編號轉換為訊息字串
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Returns the line shown in the history list for a NetState code, and "" for 0 (no new
        /// event) or any other code.
        /// </summary>
        public static String ResponseMsg(int code)
        {
            switch ((NetState)code)
            {
                case NetState.LOGIN: return "Client Login";
                case NetState.LOGOUT: return "Client Logout";
                case NetState.UPLOADFILE: return "Receiving File";
                case NetState.UPLOADOK: return "File Transmission Complete";
                case NetState.SAVEERROR: return "File Save Error";
                case NetState.FILETOOBIG: return "File Size Error";
                case NetState.SERVER_START: return "Server Start";
                case NetState.SERVER_STOP: return "Server Stop";
                case NetState.CREATEDIRFAIL: return "Create Directory Fail";
                default: return "";
            }
        }
    }
}
