using System;
using System.Collections.Generic;

namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Ausgabe bearbeiten: ausgabe.shsw mit '#' getrennt, wie get_ausgabe_art sie liest: Zeile 1
    /// die Ausgaben (1/0), 3 die lokale Datenbank, 4 die Dateiausgabe, 5 die Produktionsdatenbank.
    /// Zeile 0 und 2 (Fileserver) bleiben, wie sie sind.
    /// </summary>
    public class frm_edit_ausgabe : frm_edit_tabelle
    {
        const string datei = "ausgabe.shsw";
        /// <summary>
        /// Used as the only field of a line that is missing from the file, so a new line starts
        /// with its name.
        /// </summary>
        static readonly string[] namen = { "Beschreibung", "Ausgabe", "Fileserver", "Datenbank", "Datei", "ValdalioDB" };
        // Zeile, Spalte, Bezeichnung
        static readonly Tuple<int, int, string>[] felder =
        {
            Tuple.Create(1, 1, "Unterschrift drucken (1/0)"), Tuple.Create(1, 2, "Datenbank (1/0)"),
            Tuple.Create(1, 3, "Datei (1/0)"), Tuple.Create(1, 4, "Valdalio-DB (1/0)"),
            Tuple.Create(3, 1, "Datenbank Adresse"), Tuple.Create(3, 2, "Datenbank Benutzer"), Tuple.Create(3, 3, "Datenbank Passwort"),
            Tuple.Create(3, 4, "Datenbank Name"), Tuple.Create(3, 5, "Datenbank Port"),
            Tuple.Create(4, 1, "Datei Speicherort"), Tuple.Create(4, 2, "Dateiname FT"), Tuple.Create(4, 3, "Dateiname HFT"),
            Tuple.Create(4, 4, "Datei muss vorhanden sein (1/0)"),
            Tuple.Create(5, 1, "Valdalio-DB Server"), Tuple.Create(5, 2, "Valdalio-DB Benutzer"), Tuple.Create(5, 3, "Valdalio-DB Passwort"),
            Tuple.Create(5, 4, "Valdalio-DB Datenbank"), Tuple.Create(5, 5, "Valdalio-DB Prüfgerät-Nr"), Tuple.Create(5, 6, "Valdalio-DB Fehlerpfad"),
            Tuple.Create(5, 7, "Valdalio-DB Laser (1/0)"), Tuple.Create(5, 8, "Valdalio-DB Einzelergebnisse (1/0)"),
            Tuple.Create(5, 9, "Valdalio-DB nur Gute (1/0)"), Tuple.Create(5, 10, "Valdalio-DB Provider")
        };
        /// <summary>
        /// Field lists indexed by line number, filled in the constructor and written back by
        /// speichern.
        /// </summary>
        readonly List<string>[] zeilen = new List<string>[6];

        public frm_edit_ausgabe(frm_pruefsystem frm) : base(frm, "Ausgabe bearbeiten", 1, "Einstellung", "Wert")
        {
            string[] inhalt = lese(datei);
            for (int i = 0; i < zeilen.Length; i++)
            {
                zeilen[i] = new List<string>(i < inhalt.Length ? inhalt[i].Split('#') : new[] { namen[i] });
            }
            foreach (Tuple<int, int, string> feld in felder)
                while (zeilen[feld.Item1].Count <= feld.Item2) zeilen[feld.Item1].Add("");
            foreach (Tuple<int, int, string> feld in felder)
                zeile(feld.Item3, zeilen[feld.Item1][feld.Item2]);
        }

        protected override bool speichern()
        {
            // Grid row i belongs to felder[i] because the rows were added in that same order.
            for (int i = 0; i < felder.Length; i++)
                zeilen[felder[i].Item1][felder[i].Item2] = wert(i, 1);
            short provider;
            if (!short.TryParse(zeilen[5][10], out provider))
            {
                fehler("Der Provider der Valdalio-DB muss eine Zahl sein.");
                return false;
            }
            string[] inhalt = new string[zeilen.Length];
            for (int i = 0; i < zeilen.Length; i++)
                inhalt[i] = string.Join("#", zeilen[i]);
            schreibe(datei, inhalt);
            return true;
        }
    }
}
