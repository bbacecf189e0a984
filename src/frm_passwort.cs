using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem
{
    /// <summary>
    /// Passwortabfrage für die geschützten Menüpunkte. DialogResult.OK nur bei richtigem
    /// Passwort; sonst Cancel, der Aufrufer meldet "Zugang verweigert!".
    /// </summary>
    public class frm_passwort : Form
    {
        private readonly string passwd;
        private TextBox txt_passwort;
        private Button btn_ok;
        private Button btn_abbrechen;

        public frm_passwort(frm_pruefsystem frm, string passwd)
        {
            this.passwd = passwd;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label lbl = new Label { Text = "Bitte Passwort eingeben:", Location = new Point(12, 15), AutoSize = true };
            txt_passwort = new TextBox { Location = new Point(12, 40), Width = 260, UseSystemPasswordChar = true };
            btn_ok = new Button { Text = "OK", Location = new Point(116, 75) };
            btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(197, 75), DialogResult = DialogResult.Cancel };
            btn_ok.Click += btn_ok_Click;
            Controls.AddRange(new Control[] { lbl, txt_passwort, btn_ok, btn_abbrechen });
            Text = "Passwort";
            ClientSize = new Size(284, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            AcceptButton = btn_ok;
            CancelButton = btn_abbrechen;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            DialogResult = txt_passwort.Text == passwd ? DialogResult.OK : DialogResult.Cancel;
        }
    }
}
