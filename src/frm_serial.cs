using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem
{
    /// <summary>
    /// Eingabe (Scan) der Seriennummer des nächsten Prüflings. Setzt lbl_serial, modul_ME_Serial
    /// und modul_Serial wie pruefung_auto ("00" + letzte 14 Zeichen). cancel beendet den Auftrag.
    /// </summary>
    public class frm_serial : Form
    {
        /// <summary>
        /// The dialog only reads and writes fields on this form; it never opens or closes the order
        /// itself.
        /// </summary>
        private readonly frm_pruefsystem frm;
        /// <summary>
        /// Stays true unless OK passes both checks, so Abbrechen, Escape or closing the window all
        /// report a cancel.
        /// </summary>
        public bool cancel = true;
        private TextBox txt_serial;

        public frm_serial(frm_pruefsystem frm)
        {
            this.frm = frm;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label lbl = new Label { Text = "Seriennummer scannen oder eingeben:", Location = new Point(12, 15), AutoSize = true };
            txt_serial = new TextBox { Location = new Point(12, 40), Width = 360, Font = new Font(FontFamily.GenericSansSerif, 14) };
            Button btn_ok = new Button { Text = "OK", Location = new Point(216, 85) };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(297, 85), DialogResult = DialogResult.Cancel };
            btn_ok.Click += btn_ok_Click;
            Controls.AddRange(new Control[] { lbl, txt_serial, btn_ok, btn_abbrechen });
            Text = "Seriennummer";
            ClientSize = new Size(384, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = btn_ok;
            CancelButton = btn_abbrechen;
        }

        private void btn_ok_Click(object sender, EventArgs e)
        {
            string serial = txt_serial.Text.Trim();
            if (serial == "")
            {
                MessageBox.Show("Bitte eine Seriennummer eingeben.", "Seriennummer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            // Checked before any field of frm is set, so a refused serial leaves the previous
            // unit's values untouched.
            if (!frm.check_serialfile(serial))
            {
                MessageBox.Show("Für die Seriennummer " + serial + " gibt es keine Ergebnisdatei.\nDer Prüfling kann nicht geprüft werden.", "Seriennummer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            frm.lbl_serial.Text = serial;
            frm.modul_ME_Serial = serial;
            // Padding guarantees at least 14 characters for the Substring: "4137" becomes
            // "00000000004137", and the result is "0000000000004137".
            string ser_14 = serial.PadLeft(14, '0');
            // Longer input keeps only its tail: "AB1100000000004137" (18 characters) gives "00" +
            // "00000000004137".
            frm.modul_Serial = "00" + ser_14.Substring(ser_14.Length - 14, 14);
            cancel = false;
            DialogResult = DialogResult.OK;
        }
    }
}
