/*
 * Edits the test-constant file as a grid of number, description and value, one row per line after
 * the header. If the file does not have exactly 98 lines, the grid loads the lines from vorlage
 * instead. Saving checks each value with ist_zahl and writes the kept header plus
 * "Beschreibung;Wert;" lines, or writes nothing if any value fails.
 */
namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Prüfkonstanten bearbeiten: pruef_config_parameter.shsw, Kopfzeile und 97 Werte
    /// "Beschreibung;Wert;" (get_paramter liest die Zeile nach ihrer Nummer, check_parameter
    /// verlangt 98 Zeilen). Eine Datei mit anderer Zeilenzahl wird durch die Vorlage ersetzt.
    /// </summary>
    public class frm_edit_pruefkonstanten : frm_edit_tabelle
    {
        const string datei = "pruef_config_parameter.shsw";
        readonly string kopf;

        public frm_edit_pruefkonstanten(frm_pruefsystem frm) : base(frm, "Prüfkonstanten bearbeiten", 2, "Nr", "Beschreibung", "Wert")
        {
            string[] zeilen = lese(datei);
            if (zeilen.Length != 98)
                zeilen = vorlage(datei, " hat " + zeilen.Length + " statt 98 Zeilen");
            // Kept so speichern writes the header back unchanged. The default header applies only
            // when there are no lines at all.
            kopf = zeilen.Length > 0 ? zeilen[0] : "Beschreibung;Wert;";
            for (int i = 1; i < zeilen.Length; i++)
            {
                string[] s = zeilen[i].Split(';');
                // Only the first two fields are shown, so any further fields are lost on save.
                zeile(i.ToString(), s[0], s.Length > 1 ? s[1] : "");
            }
        }

        protected override bool speichern()
        {
            string[] zeilen = new string[tabelle.Rows.Count + 1];
            zeilen[0] = kopf;
            for (int i = 0; i < tabelle.Rows.Count; i++)
            {
                if (!ist_zahl(wert(i, 2)))
                {
                    // The row number counts from 1, matching the line number in the file after the
                    // header.
                    fehler("Keine Zahl in Zeile " + (i + 1) + " (" + wert(i, 1) + "): \"" + wert(i, 2) + "\"");
                    return false;
                }
                zeilen[i + 1] = wert(i, 1) + ";" + wert(i, 2) + ";";
            }
            schreibe(datei, zeilen);
            return true;
        }
    }
}
