/*
 * Builds a fixed three-button dialog whose answer the caller reads from ShowDialog. Each button
 * carries its own DialogResult, so a click closes the form with Yes, No or Cancel without any
 * click handler.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem.Dialoge
{
    /// <summary>Auftragswechsel: Yes = neuer Auftrag, No = Auftrag fortsetzen, Cancel = nichts.</summary>
    public class frm_auftrags_wechsel : Form
    {
        public frm_auftrags_wechsel()
        {
            Label lbl = new Label { Text = "Es ist bereits ein Auftrag erfasst.\nNeuen Auftrag erfassen oder den Auftrag fortsetzen?", Location = new Point(12, 15), Size = new Size(380, 40) };
            Button btn_neu = new Button { Text = "Neuer Auftrag", Location = new Point(12, 70), Size = new Size(120, 28), DialogResult = DialogResult.Yes };
            Button btn_weiter = new Button { Text = "Fortsetzen", Location = new Point(142, 70), Size = new Size(120, 28), DialogResult = DialogResult.No };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(272, 70), Size = new Size(120, 28), DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { lbl, btn_neu, btn_weiter, btn_abbrechen });
            Text = "Auftragswechsel";
            ClientSize = new Size(404, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // Escape maps to Abbrechen, so pressing it returns Cancel, the same result as that
            // button and as closing the window.
            CancelButton = btn_abbrechen;
        }
    }
}
