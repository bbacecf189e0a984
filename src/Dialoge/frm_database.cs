using System.Windows.Forms;

namespace Pruefsystem.Dialoge
{
    /// <summary>Datenbank</summary>
    public class frm_database : Form
    {
        public frm_database(frm_pruefsystem frm)
        {
            Text = "Datenbank";
        }
    }
}
