using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Ausgabe bearbeiten</summary>
    public class frm_edit_ausgabe : Form
    {
        public frm_edit_ausgabe(frm_pruefsystem frm)
        {
            Text = "Ausgabe bearbeiten";
        }
    }
}
