/*
 * A plain form whose only setup is its firmware-upgrade caption.
 */
using System.Windows.Forms;

namespace EVDANOR
{
    /// <summary>
    /// 固件升级窗口
    /// </summary>
    public class FormUpdate : Form
    {
        public FormUpdate()
        {
            Text = "固件升级";
        }
    }
}
