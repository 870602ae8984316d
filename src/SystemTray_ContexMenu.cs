/*
 * Tray context menu with an About item and an Exit item, added in that order. Clicking either item
 * calls its private handler, which raises the matching public event only when someone has
 * subscribed. Owners handle the actions by subscribing to these events. Two enums follow: NetState
 * codes for network status, and the month-or-day choice for history logging.
 */
using System;
using System.Windows.Forms;

namespace WG_Communication_Server
{
    /// <summary>
    /// 系統通知列之右鍵功能表
    /// </summary>
    public class SystemTray_ContexMenu : System.Windows.Forms.ContextMenu
    {

        private MenuItem ExitItem;
        private MenuItem ServerItem;
        private MenuItem AboutItem;

        /// <summary>
        /// Shared signature for all four menu events, the same shape as EventHandler.
        /// </summary>
        public delegate void OnWGMenuItemClick(object sender, EventArgs args);

        public event OnWGMenuItemClick OnSettingItemClick;
        public event OnWGMenuItemClick OnServerItemClick;
        public event OnWGMenuItemClick OnExitItemClick;
        public event OnWGMenuItemClick OnAboutItemClick;


        public SystemTray_ContexMenu()
        {
            // About is added first, so it appears above Exit in the menu.
            AboutItem = new MenuItem();
            AboutItem.Text = "About";
            AboutItem.Click += new EventHandler(AboutItem_Click);
            this.MenuItems.Add(AboutItem);

            ExitItem = new MenuItem();
            ExitItem.Text = "Exit";
            ExitItem.Click += new EventHandler(ExitItem_Click);
            this.MenuItems.Add(ExitItem);
        }

        private void SettingItem_Click(object sender, EventArgs args)
        {
            if (OnSettingItemClick != null)
                OnSettingItemClick(sender, args);
        }

        private void ServerItem_Click(object sender, EventArgs args)
        {
            if (OnServerItemClick != null)
                OnServerItemClick(sender, args);
        }

        private void ExitItem_Click(object sender, EventArgs args)
        {
            // The null check avoids raising an event that has no subscribers; with none, the click
            // does nothing.
            if (OnExitItemClick != null)
                OnExitItemClick(sender, args);
        }

        private void AboutItem_Click(object sender, EventArgs args)
        {
            if (OnAboutItemClick != null)
                OnAboutItemClick(sender, args);
        }

    }

    /// <summary>
    /// 網路連線狀態
    /// </summary>
    public enum NetState
    {
        /// <summary>
        /// Values start at 1 and count up by one, so LOGOUT is 2 and CREATEDIRFAIL is 9.
        /// </summary>
        LOGIN = 1,          //登入
        LOGOUT,             //登出
        UPLOADFILE,         //收到檔案傳輸資料
        UPLOADOK,           //檔案傳輸完成
        SAVEERROR,          //檔案寫入失敗
        FILETOOBIG,         //檔案大小錯誤
        SERVER_START,       //伺服器啟動
        SERVER_STOP,        //伺服器結束
        CREATEDIRFAIL       //建立路徑失敗
    };

    /// <summary>
    /// 歷史紀錄搜尋
    /// </summary>
    public enum History_Log
    {
        /// <summary>
        /// Set explicitly to 1 and 2, so 0 matches neither mode.
        /// </summary>
        Log_By_Month = 1,   //依月作紀錄
        Log_By_Day = 2      //依日作紀錄
    }
}
