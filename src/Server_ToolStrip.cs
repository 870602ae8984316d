using System.Windows.Forms;

namespace WG_Communication_Server
{
    /// <summary>
    /// 主視窗工具列的繪製方式
    /// </summary>
    public class Server_ToolStrip : ToolStripSystemRenderer
    {
    }
}
