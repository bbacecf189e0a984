/*
 * Asks for one line of text. The caller shows the form modally and reads rueckgabe afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem.Dialoge
{
    /// <summary>Einfache Texteingabe; der Text steht nach OK in rueckgabe.</summary>
    public class frm_inputbox : Form
    {
        /// <summary>
        /// Stays empty after Cancel or Escape, because only the OK click copies the text. Without
        /// checking DialogResult, the caller cannot tell a cancel from an empty entry.
        /// </summary>
        public string rueckgabe = "";
        private TextBox txt_eingabe;

        public frm_inputbox(string titel, string frage)
        {
            Label lbl = new Label { Text = frage, Location = new Point(12, 15), AutoSize = true };
            txt_eingabe = new TextBox { Location = new Point(12, 40), Width = 300 };
            Button btn_ok = new Button { Text = "OK", Location = new Point(156, 75), DialogResult = DialogResult.OK };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(237, 75), DialogResult = DialogResult.Cancel };
            // Enter goes through AcceptButton, which performs this same click, so the copy also
            // happens then.
            btn_ok.Click += (s, e) => rueckgabe = txt_eingabe.Text;
            Controls.AddRange(new Control[] { lbl, txt_eingabe, btn_ok, btn_abbrechen });
            Text = titel;
            ClientSize = new Size(324, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            AcceptButton = btn_ok;
            CancelButton = btn_abbrechen;
        }
    }
}
