using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>Admin-Passwort ändern</summary>
    public class frm_edit_admin_passwd : Form
    {
        public frm_edit_admin_passwd(frm_pruefsystem frm)
        {
            Text = "Admin-Passwort ändern";
        }
    }
}
