/*
 * Lets the operator pick one of the tolerance files in a drop-down, loads its lines into the table
 * inherited from frm_edit_tabelle and writes them back on save. Selecting a file clears the table,
 * keeps the first line as the header and splits each later line on semicolons into five cells.
 * speichern checks every row, rebuilds the lines with the stored header in front and writes them
 * under the selected file name.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Prüftoleranzen bearbeiten: eine der acht Toleranzdateien, die lade_toleranzen je Modultyp
    /// liest ("Nr;Beschreibung;Min;Max;Wartezeit", get_toleranz zählt die Zeilen, daher bleibt
    /// ihre Anzahl). "Speichern" schreibt die gewählte Datei und lässt den Editor offen, damit beim
    /// ersten Start alle acht angelegt werden können; "Neu laden" verwirft die Änderungen
    /// (DialogResult.Retry, der Aufrufer öffnet den Editor neu).
    /// </summary>
    public class frm_edit_toleranzen : frm_edit_tabelle
    {
        /// <summary>
        /// The order here is the order of the drop-down items, and the selected item's text is used
        /// directly as the file name for lese and schreibe.
        /// </summary>
        public static readonly string[] dateien =
        {
            "pruef_config_io_link_in.shsw", "pruef_config_io_link_out.shsw", "pruef_config_io_link_abgleich.shsw",
            "pruef_config_io_link_in_sw.shsw", "pruef_config_io_link_out_sw.shsw", "pruef_config_io_link_abgleich_sw.shsw",
            "pruef_config_io_link_rtd.shsw", "pruef_config_io_link_th.shsw"
        };

        private ComboBox cmb_datei;
        /// <summary>
        /// The first line of the loaded file; speichern writes it back unchanged in front of the
        /// table rows.
        /// </summary>
        private string kopf;

        public frm_edit_toleranzen(frm_pruefsystem frm) : base(frm, "Prüftoleranzen bearbeiten", 1, "Nr", "Beschreibung", "Min", "Max", "Wartezeit [ms]")
        {
            oben.Height = 36;
            cmb_datei = new ComboBox { Location = new Point(8, 7), Width = 320, DropDownStyle = ComboBoxStyle.DropDownList };
            cmb_datei.Items.AddRange(dateien);
            cmb_datei.SelectedIndexChanged += cmb_datei_SelectedIndexChanged;
            Button btn_neu_laden = new Button { Text = "Neu laden", Location = new Point(340, 6), DialogResult = DialogResult.Retry };
            oben.Controls.AddRange(new Control[] { cmb_datei, btn_neu_laden });
            btn_abbrechen.Text = "Schließen";
            // The index is set last, after the handler is attached, so the event fires and the
            // first file is loaded while the form is being built.
            cmb_datei.SelectedIndex = 0;
        }

        private void cmb_datei_SelectedIndexChanged(object sender, EventArgs e)
        {
            lbl_status.Text = "";
            tabelle.Rows.Clear();
            string[] zeilen = lese(cmb_datei.Text, Encoding.Default);
            // An empty or missing file gets a default header, so the saved file still starts with
            // a header line.
            kopf = zeilen.Length > 0 ? zeilen[0] : "Nr;Beschreibung;Min;Max;Wartezeit [ms]";
            for (int i = 1; i < zeilen.Length; i++)
            {
                // The four appended semicolons guarantee at least five fields. For example,
                // "3;Text" becomes "3;Text;;;;" and gives empty Min, Max and wait cells instead of
                // an index error. Fields after the fifth are dropped.
                string[] s = (zeilen[i] + ";;;;").Split(';');
                zeile(s[0], s[1], s[2], s[3], s[4]);
            }
        }

        protected override bool speichern()
        {
            string[] zeilen = new string[tabelle.Rows.Count + 1];
            zeilen[0] = kopf;
            for (int i = 0; i < tabelle.Rows.Count; i++)
            {
                int wartezeit;
                // Min and Max must pass ist_zahl, and the wait time must parse as an int, so "100"
                // is accepted and "100.5" is not. The first invalid row stops the save before
                // anything is written.
                if (!ist_zahl(wert(i, 2)) || !ist_zahl(wert(i, 3)) || !int.TryParse(wert(i, 4), out wartezeit))
                {
                    fehler("Min, Max und Wartezeit müssen Zahlen sein (Nr " + wert(i, 0) + ", " + wert(i, 1) + ").");
                    return false;
                }
                zeilen[i + 1] = string.Join(";", wert(i, 0), wert(i, 1), wert(i, 2), wert(i, 3), wert(i, 4));
            }
            schreibe(cmb_datei.Text, zeilen, Encoding.Default);
            lbl_status.Text = cmb_datei.Text + " gespeichert";
            return false;
        }
    }
}
