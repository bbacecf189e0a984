using System.Windows.Forms;

namespace Pruefsystem.Global
{
    /// <summary>Prüfbericht</summary>
    public class frm_ausgabe_unterschrift : Form
    {
        public frm_ausgabe_unterschrift(frm_pruefsystem frm, bool drucken)
        {
            Text = "Prüfbericht";
        }
    }
}
