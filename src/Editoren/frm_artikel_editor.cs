/*
 * Edits the article file as a twelve-column grid, one row per article, on top of frm_edit_tabelle,
 * which supplies the grid, the file helpers and the save button that calls speichern. Loading
 * skips the header line and blank lines. speichern checks every row and writes the header plus all
 * rows only if every row passes; otherwise it reports the first bad row and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Artikel bearbeiten: die Artikeldatei, die frm_erfassung liest (artikel.shsw, eine Zeile je
    /// Artikel). Neue Artikel in der letzten, leeren Zeile, "Löschen" entfernt die gewählten. Der
    /// Modultyp eines Artikels kommt aus den Listen der allgemeinen Konfiguration.
    /// </summary>
    public class frm_artikel_editor : frm_edit_tabelle
    {
        /// <summary>
        /// Written back as the first line; its twelve fields also name the grid columns.
        /// </summary>
        const string kopf = "Artikelnummer;DeviceType;DeviceID;VendorID;VendorID schreiben;VendorName;VendorText;ProduktName;ProduktID;ProduktText;HardwareRevision;SpecificTag";

        public frm_artikel_editor(frm_pruefsystem frm) : base(frm, "Artikel bearbeiten", 0, kopf.Split(';'))
        {
            tabelle.AllowUserToAddRows = true;
            tabelle.AllowUserToDeleteRows = true;
            tabelle.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            Width = 1000;
            // Placed 82 pixels left of the inherited save button, in the same parent, and anchored
            // top-right so it stays beside that button on resize.
            Button btn_loeschen = new Button { Text = "Löschen", Location = new System.Drawing.Point(btn_speichern.Left - 82, 8), Anchor = AnchorStyles.Top | AnchorStyles.Right };
            btn_loeschen.Click += btn_loeschen_Click;
            btn_speichern.Parent.Controls.Add(btn_loeschen);
            foreach (string z in lese(frm_erfassung.artikel_datei).Skip(1))
                if (z.Trim() != "") zeile((z + new string(';', 11)).Split(';').Take(12).ToArray());
        }

        private void btn_loeschen_Click(object sender, EventArgs e)
        {
            // Collects rows from whole-row selections and from single selected cells, removes
            // duplicates, and copies them to a list before removing any rows. The uncommitted new
            // row is skipped.
            foreach (DataGridViewRow r in tabelle.SelectedRows.Cast<DataGridViewRow>().Concat(tabelle.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow)).Distinct().ToList())
                if (!r.IsNewRow) tabelle.Rows.Remove(r);
        }

        protected override bool speichern()
        {
            List<string> zeilen = new List<string> { kopf };
            HashSet<string> nummern = new HashSet<string>();
            for (int i = 0; i < tabelle.Rows.Count; i++)
            {
                if (tabelle.Rows[i].IsNewRow) continue;
                string[] w = Enumerable.Range(0, 12).Select(s => wert(i, s)).ToArray();
                string nr = w[0], grund = null;
                // HashSet.Add returns false on a repeat, so the second of two equal article
                // numbers is rejected.
                if (nr == "" || !nummern.Add(nr)) grund = "Artikelnummer leer oder doppelt.";
                else if (w.Any(x => x.Contains(";"))) grund = "';' ist nicht erlaubt.";
                else if (w[4] != "true" && w[4] != "false") grund = "VendorID schreiben muss true oder false sein.";
                // DeviceType, DeviceID and VendorID must be one- or two-digit hex bytes separated
                // by '-' or a space, such as 00-10-00 or "1 A". They are checked only if no
                // earlier rule failed.
                for (int k = 1; k <= 3 && grund == null; k++)
                    if (!Regex.IsMatch(w[k], "^[0-9A-Fa-f]{1,2}([- ][0-9A-Fa-f]{1,2})*$"))
                        grund = tabelle.Columns[k].HeaderText + " \"" + w[k] + "\" ist kein Hex-Wert wie 00-10-00.";
                if (grund != null)
                {
                    // The row number counts from 1 in grid order.
                    fehler("Artikel \"" + nr + "\" (Zeile " + (i + 1) + "): " + grund);
                    return false;
                }
                zeilen.Add(string.Join(";", w));
            }
            schreibe(frm_erfassung.artikel_datei, zeilen.ToArray());
            return true;
        }
    }
}
