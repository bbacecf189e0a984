/*
 * Shows a modal message around a single test run. In modus 0 it asks for the part to be inserted
 * and closes with OK when the button is pressed or the main window's start flag turns true; Cancel
 * is offered only in this mode. In modus 1 it shows pass or fail from the main window, coloured
 * green or red, and can close itself. Load starts the single timer for both modes, and FormClosed
 * stops it so no tick fires after the dialog is gone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem
{
    /// <summary>
    /// Meldungen zum Prüfablauf. Modus 0: Prüfling einlegen und starten (OK oder der Starteingang
    /// des Schranks; Abbrechen bricht den Prüfling ab). Modus 1: Ergebnis nach der Prüfung, bei
    /// n.i.O. mit dem letzten Fehler (get_last_error); mit auto_close schließt sie sich selbst.
    /// </summary>
    public class frm_Meldungen : Form
    {
        private readonly frm_pruefsystem frm;
        private readonly int modus;
        private readonly bool auto_close;
        private readonly string text;
        private Label lbl_meldung;
        /// <summary>
        /// One timer serves both modes: in modus 0 it polls the start flag every 200 ms, and in
        /// modus 1 Load resets it to 2000 ms as the display time.
        /// </summary>
        private Timer trm_start;

        public frm_Meldungen(frm_pruefsystem frm, string text, int modus, bool auto_close)
        {
            this.frm = frm;
            this.text = text;
            this.modus = modus;
            this.auto_close = auto_close;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lbl_meldung = new Label { Location = new Point(12, 12), Size = new Size(460, 110), Font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            Button btn_ok = new Button { Text = "OK", Location = new Point(296, 135), Size = new Size(85, 28), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { lbl_meldung, btn_ok });
            if (modus == 0)
            {
                Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(387, 135), Size = new Size(85, 28), DialogResult = DialogResult.Cancel };
                Controls.Add(btn_abbrechen);
                CancelButton = btn_abbrechen;
            }
            trm_start = new Timer { Interval = 200 };
            trm_start.Tick += trm_start_Tick;
            AcceptButton = btn_ok;
            Text = "Prüfung";
            ClientSize = new Size(484, 175);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Load += frm_Meldungen_Load;
            FormClosed += (s, e) => trm_start.Stop();
        }

        private void frm_Meldungen_Load(object sender, EventArgs e)
        {
            if (modus == 0)
            {
                // An empty text falls back to the standard prompt, which includes the serial
                // number from the main window's label.
                lbl_meldung.Text = text != "" ? text : "Prüfling " + frm.lbl_serial.Text + " einlegen\nund Start drücken";
                trm_start.Start();
            }
            else
            {
                if (frm.geprüft_ok)
                {
                    lbl_meldung.Text = "Prüfling i.O.";
                    lbl_meldung.BackColor = Color.YellowGreen;
                }
                else
                {
                    string fehler = "";
                    // If get_last_error throws ArgumentOutOfRangeException, the label shows
                    // "Prüfung abgebrochen" instead of an error text.
                    try { fehler = frm.get_last_error(); }
                    catch (ArgumentOutOfRangeException) { fehler = "Prüfung abgebrochen"; }
                    lbl_meldung.Text = "Prüfling n.i.O.\n" + fehler;
                    lbl_meldung.BackColor = Color.Red;
                    lbl_meldung.Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold);
                }
                if (text != "") lbl_meldung.Text += "\n" + text;
                if (auto_close)
                {
                    trm_start.Interval = 2000;
                    trm_start.Start();
                }
            }
        }

        /// <summary>Modus 0: Starteingang des Schranks gedrückt. Modus 1: Anzeigezeit abgelaufen.</summary>
        private void trm_start_Tick(object sender, EventArgs e)
        {
            // In modus 1 the timer runs only when auto_close is set, so this closes the dialog
            // after 2000 ms. In modus 0 it closes as soon as frm.start is seen true.
            if (modus != 0 || frm.start)
            {
                trm_start.Stop();
                DialogResult = DialogResult.OK;
            }
        }
    }
}
