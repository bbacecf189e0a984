using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Artikel bearbeiten</summary>
    public class frm_artikel_editor : Form
    {
        public frm_artikel_editor(frm_pruefsystem frm)
        {
            Text = "Artikel bearbeiten";
        }
    }
}
