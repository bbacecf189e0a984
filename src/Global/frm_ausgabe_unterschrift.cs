/*
 * Builds the report lines once in the constructor from the labels and fields of the main form and
 * from its lst_pruefung list. The lines are shown in a read-only monospace text box and, when
 * drucken is set, sent to the default printer as the form loads. Printing works page by page
 * through the same list, and naechste_zeile carries the position from one PrintPage call to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace Pruefsystem.Global
{
    /// <summary>
    /// Prüfbericht mit Unterschriftsfeld: Seriennummer, Auftrag, Artikel, jede Prüfung mit
    /// Min/Max/Ist und das Ergebnis. Mit drucken geht er beim Laden an den Standarddrucker.
    /// </summary>
    public class frm_ausgabe_unterschrift : Form
    {
        private readonly frm_pruefsystem frm;
        private readonly bool drucken;
        private readonly List<string> zeilen;
        /// <summary>
        /// The index of the next line to print. It is reset before each print run and advanced by
        /// seite_drucken across pages.
        /// </summary>
        private int naechste_zeile;

        public frm_ausgabe_unterschrift(frm_pruefsystem frm, bool drucken)
        {
            this.frm = frm;
            this.drucken = drucken;
            zeilen = bericht();
            TextBox txt_bericht = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9), Text = string.Join("\r\n", zeilen) };
            Controls.Add(txt_bericht);
            Text = "Prüfbericht " + frm.lbl_serial.Text;
            ClientSize = new Size(760, 560);
            StartPosition = FormStartPosition.CenterParent;
            Load += frm_ausgabe_unterschrift_Load;
        }

        private List<string> bericht()
        {
            List<string> text = new List<string>
            {
                "Prüfbericht IO-Link-Modul",
                "",
                "Datum:          " + frm.StartDateTime.ToString("g"),
                "Seriennummer:   " + frm.lbl_serial.Text,
                "Auftrag:        " + frm.lbl_Auftragsnummer.Text,
                "Artikel:        " + frm.lbl_Artikelnummer.Text + " (" + frm.get_modul_name(frm.modul_typ) + ")",
                "Prüfsoftware:   " + frm.version(),
                "",
                string.Format("{0,-40} {1,12} {2,12} {3,12}", "Prüfung", "Min", "Max", "Ist")
            };
            // Searches the main form's whole control tree by name. First throws if no control of
            // that name exists, and the cast throws if the control is not a ListView.
            ListView pruefungen = (ListView)frm.Controls.Find("lst_pruefung", true).First();
            foreach (ListViewItem item in pruefungen.Items)
                text.Add(string.Format("{0,-40} {1,12} {2,12} {3,12}", item.Text.Length > 40 ? item.Text.Substring(0, 40) : item.Text, item.SubItems[1].Text, item.SubItems[2].Text, item.SubItems[3].Text));
            text.Add("");
            text.Add("Ergebnis:       " + (frm.geprüft_ok ? "i.O." : "n.i.O."));
            text.Add("");
            text.Add("");
            text.Add("Prüfer: ______________________    Unterschrift: ______________________");
            return text;
        }

        private void frm_ausgabe_unterschrift_Load(object sender, EventArgs e)
        {
            if (!drucken) return;
            try
            {
                PrintDocument dokument = new PrintDocument { DocumentName = "Pruefbericht_" + frm.lbl_serial.Text };
                dokument.PrintPage += seite_drucken;
                naechste_zeile = 0;
                // Print blocks until PrintPage stops requesting pages. Any exception, such as
                // having no printer, is shown in a message box and the report stays open.
                dokument.Print();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Prüfbericht konnte nicht gedruckt werden: \n" + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void seite_drucken(object sender, PrintPageEventArgs e)
        {
            using (Font schrift = new Font(FontFamily.GenericMonospace, 8))
            {
                // MarginBounds ist in 1/100 Zoll; gezeichnet wird in Punkt (1/72 Zoll), der Einheit,
                // in der Mono die Druckgrafik ohnehin anlegt.
                e.Graphics.PageUnit = GraphicsUnit.Point;
                // Margins in hundredths of an inch times 0.72 give points; for example, a top
                // margin of 100 (one inch) becomes 72 pt.
                float y = e.MarginBounds.Top * 0.72f;
                float hoehe = schrift.GetHeight(e.Graphics);
                // A line is drawn only if it fits completely above the bottom margin; the
                // remaining lines wait for the next page.
                while (naechste_zeile < zeilen.Count && y + hoehe <= e.MarginBounds.Bottom * 0.72f)
                {
                    e.Graphics.DrawString(zeilen[naechste_zeile++], schrift, Brushes.Black, e.MarginBounds.Left * 0.72f, y);
                    y += hoehe;
                }
            }
            // While lines remain, this requests another page, so PrintPage is raised again and
            // continues at naechste_zeile.
            e.HasMorePages = naechste_zeile < zeilen.Count;
        }
    }
}
