using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Allgemeine Konfiguration bearbeiten</summary>
    public class frm_edit_all_config : Form
    {
        public frm_edit_all_config(frm_pruefsystem frm)
        {
            Text = "Allgemeine Konfiguration bearbeiten";
        }
    }
}
