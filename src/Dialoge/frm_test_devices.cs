using System.Windows.Forms;

namespace Pruefsystem.Dialoge
{
    /// <summary>Testgeräte</summary>
    public class frm_test_devices : Form
    {
        public frm_test_devices(frm_pruefsystem frm, str_geraete_schrank geraete)
        {
            Text = "Testgeräte";
        }
    }
}
