using System;
using System.Linq;
using Pruefsystem.Global;

namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Allgemeine Konfiguration bearbeiten: config.shsw, Zeile 2 bis 49 als "Name;Wert;" (die
    /// Artikelnummer-Listen der Zeilen 24-46 als "Nr;Nr;..."), wie lade_config_algemein sie nach
    /// ihrer Position liest. Das Schichtführer-Passwort (Zeile 9) wird im Klartext gezeigt und
    /// mit PasswordEncoder verschlüsselt gespeichert; Zeile 1 erhält den Hash, den das Laden prüft.
    /// </summary>
    public class frm_edit_all_config : frm_edit_tabelle
    {
        const string datei = "config.shsw";
        const int passwort_zeile = 9;
        // Zeilen, die lade_config_algemein mit Convert.ToInt16 liest
        static readonly int[] zahl_zeilen = { 11, 12, 16, 17 };
        string[] zeilen;

        public frm_edit_all_config(frm_pruefsystem frm) : base(frm, "Allgemeine Konfiguration bearbeiten", 1, "Einstellung", "Wert")
        {
            zeilen = lese(datei);
            if (zeilen.Length < 50)
                zeilen = vorlage(datei, " hat " + zeilen.Length + " statt 50 Zeilen");
            for (int i = 2; i < zeilen.Length; i++)
            {
                string[] s = zeilen[i].Split(';');
                string w = string.Join(";", s.Skip(1)).TrimEnd(';');
                if (i == passwort_zeile)
                {
                    try { w = new PasswordEncoder().DecryptWithByteArray(w); }
                    catch (Exception) { w = ""; }
                }
                zeile(s[0], w);
            }
        }

        protected override bool speichern()
        {
            for (int i = 2; i < zeilen.Length; i++)
            {
                string w = wert(i - 2, 1);
                short zahl;
                if (zahl_zeilen.Contains(i) && !short.TryParse(w, out zahl))
                {
                    fehler(wert(i - 2, 0) + " muss eine ganze Zahl sein: \"" + w + "\"");
                    return false;
                }
                if (i == passwort_zeile) w = new PasswordEncoder().EncryptWithByteArray(w);
                zeilen[i] = wert(i - 2, 0) + ";" + w + ";";
            }
            zeilen[1] = "";
            zeilen[1] = frm.make_hash_byt(frm.string_arr_tobyte_arr(zeilen));
            schreibe(datei, zeilen);
            return true;
        }
    }
}
