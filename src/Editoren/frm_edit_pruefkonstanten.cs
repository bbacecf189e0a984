using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Prüfkonstanten bearbeiten</summary>
    public class frm_edit_pruefkonstanten : Form
    {
        public frm_edit_pruefkonstanten(frm_pruefsystem frm)
        {
            Text = "Prüfkonstanten bearbeiten";
        }
    }
}
