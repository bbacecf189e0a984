/*
 * Shows the lines of one configuration file as a grid and writes them back. A derived editor reads
 * the file with lese, which falls back to vorlage when the file is missing from config_dir, and
 * fills rows with zeile. Its speichern reads the cells back with wert, checks them with ist_zahl
 * and fehler, and writes them with schreibe. The save button commits the open cell and calls
 * speichern. Only a true result sets DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Gemeinsame Grundlage der Konfigurationseditoren: eine Tabelle der Werte einer Datei aus
    /// config_dir, "Speichern" schreibt sie im selben Aufbau zurück. Fehlt die Datei (erster Start),
    /// kommen die Werte aus der mitgelieferten Vorlage (Ordner "Vorlage" neben dem Programm).
    /// </summary>
    public abstract class frm_edit_tabelle : Form
    {
        protected readonly frm_pruefsystem frm;
        protected DataGridView tabelle;
        protected Panel oben;
        protected Label lbl_status;
        protected Button btn_speichern;
        protected Button btn_abbrechen;

        protected frm_edit_tabelle(frm_pruefsystem frm, string titel, int nur_lesen, params string[] spalten)
        {
            this.frm = frm;
            // Users cannot add or delete rows, so the grid keeps exactly the rows added through
            // zeile. That keeps indexes like wert(i - 2, ...) aligned with the file's lines.
            tabelle = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
            foreach (string spalte in spalten)
                tabelle.Columns.Add(spalte, spalte);
            // spalten[0] is read here, so at least one column name must be passed.
            if (spalten[0] == "Nr") tabelle.Columns[0].FillWeight = 25;
            // The first nur_lesen columns are read-only. For example, 1 keeps the name column
            // fixed and leaves only the values editable. The value must not exceed the number of
            // columns.
            for (int i = 0; i < nur_lesen; i++)
                tabelle.Columns[i].ReadOnly = true;
            oben = new Panel { Dock = DockStyle.Top, Height = 0, Width = 700 };
            Panel unten = new Panel { Dock = DockStyle.Bottom, Height = 40, Width = 700 };
            lbl_status = new Label { Location = new Point(8, 12), AutoSize = true };
            btn_speichern = new Button { Text = "Speichern", Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(530, 8) };
            // With DialogResult Cancel and CancelButton, both this button and Escape close a modal
            // editor without saving.
            btn_abbrechen = new Button { Text = "Abbrechen", Anchor = AnchorStyles.Top | AnchorStyles.Right, Location = new Point(612, 8), DialogResult = DialogResult.Cancel };
            btn_speichern.Click += btn_speichern_Click;
            unten.Controls.AddRange(new Control[] { lbl_status, btn_speichern, btn_abbrechen });
            // tabelle comes first in this list, so the two docked panels take their edges and the
            // Fill grid gets the remaining space.
            Controls.AddRange(new Control[] { tabelle, oben, unten });
            Text = titel;
            ClientSize = new Size(700, 500);
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = btn_abbrechen;
        }

        /// <summary>Schreibt die Tabelle in die Datei; true schließt den Editor.</summary>
        protected abstract bool speichern();

        private void btn_speichern_Click(object sender, EventArgs e)
        {
            // Commits a cell that is still being edited, so wert sees the text just typed.
            tabelle.EndEdit();
            try
            {
                // false keeps the editor open, normally after speichern has reported the problem
                // through fehler.
                if (speichern()) DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                // A failed read or write also leaves the editor open, so the entries are not lost.
                MessageBox.Show("Kann Datei nicht speichern:\n" + ex.Message, "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        /// <summary>Die Zeilen der Datei in config_dir, sonst die der Vorlage.</summary>
        protected string[] lese(string datei, Encoding kodierung = null)
        {
            // The path is built by plain concatenation, so config_dir must end with a separator.
            if (File.Exists(frm.config_dir + datei))
                return File.ReadAllLines(frm.config_dir + datei, kodierung ?? Encoding.UTF8);
            return vorlage(datei, " fehlt", kodierung);
        }

        /// <summary>Die Zeilen der mitgelieferten Vorlage, keine, wenn auch sie fehlt.</summary>
        protected string[] vorlage(string datei, string grund, Encoding kodierung = null)
        {
            string pfad = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Vorlage", datei);
            lbl_status.Text = datei + grund + ", Werte aus der Vorlage";
            frm.add_debug_log("Editor: " + datei + grund + ", Vorlage " + pfad);
            // Returns an empty array when the template is missing too. Callers must handle having
            // fewer lines than expected.
            return File.Exists(pfad) ? File.ReadAllLines(pfad, kodierung ?? Encoding.UTF8) : new string[0];
        }

        protected void schreibe(string datei, string[] zeilen, Encoding kodierung = null)
        {
            // UTF-8 ohne BOM, wie die mitgelieferten Dateien; sonst die Kodierung, mit der gelesen wird.
            if (kodierung == null || kodierung.CodePage == 65001) kodierung = new UTF8Encoding(false);
            File.WriteAllLines(frm.config_dir + datei, zeilen, kodierung);
            frm.add_debug_log("Editor: " + datei + " gespeichert");
        }

        protected void zeile(params string[] werte)
        {
            tabelle.Rows.Add(werte);
        }

        protected string wert(int zeile, int spalte)
        {
            object w = tabelle.Rows[zeile].Cells[spalte].Value;
            // An empty cell reads as "". Values are trimmed, so surrounding spaces are never
            // saved.
            return w == null ? "" : w.ToString().Trim();
        }

        /// <summary>Eine Zahl, wie get_toleranz/get_paramter sie lesen ('.' wird zu ',').</summary>
        protected bool ist_zahl(string text)
        {
            double d;
            // Under a culture with ',' as decimal separator, "1.5" becomes "1,5" and parses as
            // 1.5. Without the replacement, '.' could be taken as a group separator.
            return double.TryParse(text.Replace('.', ','), NumberStyles.Any, CultureInfo.CurrentCulture, out d);
        }

        protected void fehler(string text)
        {
            MessageBox.Show(text, "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }
}
