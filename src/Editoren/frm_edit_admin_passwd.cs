/*
 * Dialog that overwrites the admin password file in the main form's configuration folder with one
 * line holding the new password. OK has no DialogResult, so the form stays open while validation
 * fails. It closes only after writing, by setting DialogResult itself. Cancel and Escape close
 * without writing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Admin-Passwort ändern: das neue Passwort zweimal, geschrieben als "Passwort;neu;" in
    /// passwd.shsw, die check_passwd liest.
    /// </summary>
    public class frm_edit_admin_passwd : Form
    {
        private readonly frm_pruefsystem frm;
        private TextBox txt_passwort;
        private TextBox txt_wiederholung;

        public frm_edit_admin_passwd(frm_pruefsystem frm)
        {
            this.frm = frm;
            Label lbl_neu = new Label { Text = "Neues Passwort:", Location = new Point(12, 15), AutoSize = true };
            txt_passwort = new TextBox { Location = new Point(150, 12), Width = 160, UseSystemPasswordChar = true };
            Label lbl_wiederholung = new Label { Text = "Wiederholung:", Location = new Point(12, 48), AutoSize = true };
            txt_wiederholung = new TextBox { Location = new Point(150, 45), Width = 160, UseSystemPasswordChar = true };
            Button btn_ok = new Button { Text = "OK", Location = new Point(154, 85) };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(235, 85), DialogResult = DialogResult.Cancel };
            btn_ok.Click += btn_ok_Click;
            Controls.AddRange(new Control[] { lbl_neu, txt_passwort, lbl_wiederholung, txt_wiederholung, btn_ok, btn_abbrechen });
            Text = "Admin-Passwort ändern";
            ClientSize = new Size(324, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = btn_ok;
            CancelButton = btn_abbrechen;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            string fehler = null;
            // An empty password is refused, and so is ';' because it separates the fields of the
            // written line; for example "a;b" would be read back as two fields.
            if (txt_passwort.Text == "" || txt_passwort.Text.Contains(";")) fehler = "Das Passwort darf nicht leer sein und kein ';' enthalten.";
            else if (txt_passwort.Text != txt_wiederholung.Text) fehler = "Die Passwörter stimmen nicht überein.";
            if (fehler != null)
            {
                MessageBox.Show(fehler, "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // Replaces the whole file with the single line "Passwort;<neu>;" followed by a line
            // break.
            File.WriteAllText(frm.config_dir + "passwd.shsw", "Passwort;" + txt_passwort.Text + ";" + Environment.NewLine);
            frm.add_debug_log("Admin-Passwort geändert");
            // Setting DialogResult here closes the modal dialog and returns OK to the caller.
            DialogResult = DialogResult.OK;
        }
    }
}
