/*
 * Shows a read-only text of the main form's version, configuration folder, output switches with
 * their targets, current order data and module type. The text is built once in the constructor, so
 * later changes on the main form do not appear in a dialog that is already open.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem.Dialoge
{
    /// <summary>Info: Programmversion und die wichtigsten Einstellungen.</summary>
    public class frm_info : Form
    {
        public frm_info(frm_pruefsystem frm)
        {
            TextBox txt_info = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 12), Size = new Size(460, 230) };
            // Lines are joined with CR LF because a multiline TextBox only breaks lines on that
            // sequence.
            txt_info.Text = string.Join("\r\n", new[]
            {
                "Prüfsystem IO-Link",
                "Version: " + frm.version(),
                "Konfiguration: " + frm.config_dir,
                "",
                "Ausgabe Unterschrift: " + frm.ausgabe_Unterschrift,
                "Ausgabe Datenbank: " + frm.ausgabe_Database + " (" + frm.ausgabe_data_adress + ")",
                "Ausgabe Datei: " + frm.ausgabe_File + " (" + frm.ausgabe_file_speicherort + ")",
                "Ausgabe Produktionsdatenbank: " + frm.ausgabe_valdalio_db + " (" + frm.Valdalio_DB_server + ")",
                "Auftragsnummer: " + frm.auftragsnummer + ", Artikelnummer: " + frm.artikelnummer + ", Menge: " + frm.mengen_eingabe,
                "Schichtführung: " + frm.schichtfuehrer + ", Sperre nach Fehlern: " + frm.sperre_pruefsystem_nach_fehler,
                "Modultyp: " + frm.modul_typ + " - " + frm.get_modul_name(frm.modul_typ)
            });
            Button btn_ok = new Button { Text = "OK", Location = new Point(397, 252), DialogResult = DialogResult.OK };
            Controls.AddRange(new Control[] { txt_info, btn_ok });
            Text = "Info";
            ClientSize = new Size(484, 287);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // With AcceptButton set, Enter closes the dialog with OK, the same as clicking the
            // button.
            AcceptButton = btn_ok;
        }
    }
}
