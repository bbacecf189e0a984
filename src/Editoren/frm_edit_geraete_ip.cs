using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Geräteadressen bearbeiten</summary>
    public class frm_edit_geraete_ip : Form
    {
        public frm_edit_geraete_ip(frm_pruefsystem frm)
        {
            Text = "Geräteadressen bearbeiten";
        }
    }
}
