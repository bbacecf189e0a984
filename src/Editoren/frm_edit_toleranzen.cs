using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Prüftoleranzen bearbeiten</summary>
    public class frm_edit_toleranzen : Form
    {
        public frm_edit_toleranzen(frm_pruefsystem frm)
        {
            Text = "Prüftoleranzen bearbeiten";
        }
    }
}
