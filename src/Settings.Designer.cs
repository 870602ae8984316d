using System;
using System.Windows.Forms;

namespace WG_Communication_Server
{
    /// <summary>
    /// login/logout 的代碼表
    /// </summary>
    public struct AgentID
    {
        public string login_name;
        public string IP;
        public Int16 agentID;
    }

    /// <summary>
    /// 檢索條件
    /// </summary>
    public struct SearchPattern
    {
        public string Name_Pattern;
        public Int32 Year1;
        public Int32 Month1;
        public Int32 Day1;
        public Int32 Year2;
        public Int32 Month2;
        public Int32 Day2;
    }

    /// <summary>
    /// port number
    /// </summary>
    public struct PACID
    {
        public Int16 port_id;
    }

    /// <summary>
    /// 使用者的帳號
    /// </summary>
    public struct User_Account
    {
        public string user_name;
        public string password;
        public string root_dir;
    }


}
namespace WG_Communication_Server.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
    }
}
