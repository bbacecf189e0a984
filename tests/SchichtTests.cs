/*
 * Tests the shift-leader rules: a per-serial retry limit, a per-order error limit, a station lock
 * after a run of failures, and detection of a changed log. Most tests go through the program's
 * order loop; the last one calls the schichtfuehrer class directly. schicht_an writes the
 * settings, connects the instruments and loads the password. Auftrag builds a Dialoge that fills
 * in order entry, hands out serials from a queue and ends the loop by cancelling when the queue is
 * empty; any other form goes to an optional callback. bestelle then runs the whole loop in one
 * Ui.Run, and the tests check the dialogs, lbl_ges and the log file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BIB_Schichtfuehrer;
using Xunit;

namespace Pruefsystem.Tests
{
    /// <summary>
    /// Shift leading through the order loop of the program. The bench's supply current fails every
    /// unit at the first step, so a unit takes seconds.
    /// </summary>
    public class SchichtTests
    {
        /// <summary>Shift leading on (folders under the station's configuration), instruments connected.</summary>
        static void schicht_an(Station st, Bench_Datei bench, params string[] name_wert)
        {
            // The supply current that, as the class summary says, makes every unit fail at the
            // first step.
            bench.Setze("netzteil.strom.0", "0.15");
            st.setze_config("Schichtfuehrung", "true");
            st.setze_config("Schichtfuehrer_Log_Pfad", st.Datei("Schichtfuehrer"));
            st.setze_config("Schichtfuehrer_Sicherung_Pfad", st.Datei("Sicherung"));
            // name_wert holds pairs of setting name and value; an odd length would index past the
            // end.
            for (int i = 0; i < name_wert.Length; i += 2)
                st.setze_config(name_wert[i], name_wert[i + 1]);
            // The instruments are connected and the password is loaded before any order starts.
            st.verbinde_geraete();
            Ui.Run(() => Ui.Aufruf(st.frm, "check_passwd"));
        }

        static DialogResult? anmelden(Form f, string passwort = "schicht")
        {
            // Clicks the form's first button, whatever its text, after filling in the name and the
            // password.
            return Dialoge.Ausfuellen(f, f.Controls.OfType<Button>().First().Text, "txt_name", "Schichtfuehrer", "txt_passwort", passwort);
        }

        /// <summary>
        /// An order of article 1006000 through the menu; the serial dialog gets the serials in turn
        /// and is cancelled when none is left; the shift leader's window and message boxes go to
        /// schicht (null: cancel).
        /// </summary>
        static Dialoge Auftrag(string auftrag, Queue<string> serials, Func<Form, string, int, DialogResult?> schicht = null)
        {
            return new Dialoge((f, text, mal) =>
            {
                // Device check and messages are confirmed, and an order change is accepted; the
                // form is matched by its type name.
                if (f is frm_device_check || f is frm_Meldungen) return DialogResult.OK;
                if (f.GetType().Name == "frm_auftrags_wechsel") return DialogResult.Yes;
                // Article 1006000, order number from the test, quantity 5.
                if (f is frm_erfassung) return Dialoge.Ausfuellen(f, "OK", "cmb_artikel", "1006000", "txt_auftrag", auftrag, "txt_menge", "5");
                // Each serial prompt takes the next serial; an empty queue cancels, which ends the
                // order loop.
                if (f is frm_serial) return serials.Count == 0 ? DialogResult.Cancel : Dialoge.Ausfuellen(f, "OK", "txt_serial", serials.Dequeue());
                if (f is frm_passwort) return Dialoge.Ausfuellen(f, "OK", "txt_passwort", "admin");
                return schicht == null ? DialogResult.Cancel : schicht(f, text, mal);
            });
        }

        static void bestelle(Station st, Dialoge d)
        {
            Ui.Run(() => Ui.Aufruf(st.frm, "TSM_auftrag_Click", null, EventArgs.Empty), d);
        }

        static string log(Station st) { return File.ReadAllText(st.Datei("Schichtfuehrer/schichtfuehrer_log.txt")); }

        [Fact]
        public void Serial_ueber_der_Wiederholgrenze_braucht_Freigabe()
        {
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                // A serial may be tested only once before the shift leader must release it.
                schicht_an(st, bench, "Schichtfuehrer_Serial_Retry", "1");
                int anmeldungen = 0;
                // The same serial three times, so the second and third attempts hit the limit.
                Dialoge d = Auftrag("A1", new Queue<string>(new[] { "1234567890400001", "1234567890400001", "1234567890400001" }), (f, text, mal) =>
                {
                    if (!(f is frm_schichtfuehrer_meldung)) return DialogResult.Cancel;
                    // The first time nobody releases; the second time a wrong password, then the right one.
                    if (anmeldungen++ == 0) return DialogResult.Cancel;
                    return anmelden(f, mal == 0 ? "falsch" : "schicht");
                });
                bestelle(st, d);
                Assert.True(d.Enthaelt("bereits mehr als 1Mal geprüft"));
                Assert.True(d.Enthaelt("Name oder Passwort falsch."));
                Assert.Equal("2", Ui.Feld<Label>(st.frm, "lbl_ges").Text);
                // The log has no space between the serial and "wurde", so the check matches that
                // text exactly.
                Assert.Contains("Serial: 1234567890400001wurde freigegeben", log(st));
                Assert.Contains(";Schichtfuehrer;OK;Wiederholungen der Serial 1234567890400001 zurückgesetzt", log(st));
            }
        }

        [Fact]
        public void Auftrag_ueber_der_Fehlergrenze_gesperrt_bis_Freigabe_und_Freigabe_loeschen()
        {
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                // One failed unit is allowed per order; with every unit failing, the order is
                // locked after the first failure.
                schicht_an(st, bench, "Schichtfuehrer_Max_Fehler_Auftrag", "1");
                Dialoge d = Auftrag("A2", new Queue<string>(new[] { "1234567890400002", "1234567890400003", "1234567890400004" }));
                bestelle(st, d);
                Assert.True(d.Enthaelt("Dieser Auftrag wurde auf Grund zu viele Fehler gesperrt."));
                Assert.Equal("2", Ui.Feld<Label>(st.frm, "lbl_ges").Text);

                // The same order again: the shift leader logs in, the order is released and one
                // more unit is tested.
                d = Auftrag("A2", new Queue<string>(new[] { "1234567890400004" }), (f, text, mal) => f is frm_schichtfuehrer_meldung ? anmelden(f) : DialogResult.Cancel);
                bestelle(st, d);
                Assert.True(d.Enthaelt("Maximale Anzahl an zulässigen Fehler"));
                Assert.Equal("1", Ui.Feld<Label>(st.frm, "lbl_ges").Text);
                Assert.Contains("Auftrag: A2wurde freigegeben", log(st));

                // "Freigabe löschen": the order is blocked again at its next unit.
                d = new Dialoge((f, text) =>
                {
                    if (f is frm_passwort) return Dialoge.Ausfuellen(f, "OK", "txt_passwort", "admin");
                    // The input box is matched by its type name and given the order whose release
                    // is deleted.
                    if (f.GetType().Name == "frm_inputbox") return Dialoge.Ausfuellen(f, "OK", "txt_eingabe", "A2");
                    if (f is frm_schichtfuehrer_meldung) return anmelden(f);
                    return DialogResult.Cancel;
                });
                Ui.Run(() => Ui.Aufruf(st.frm, "tsm_schicht_clear_auftrag_Click", null, EventArgs.Empty), d);
                Assert.Contains(";Schichtfuehrer;OK;Die Freigabe für den Auftrag: A2 wurde gelöscht", log(st));
                // A new unit of A2 meets the lock again.
                d = Auftrag("A2", new Queue<string>(new[] { "1234567890400005" }));
                bestelle(st, d);
                Assert.True(d.Enthaelt("Dieser Auftrag wurde auf Grund zu viele Fehler gesperrt."));
            }
        }

        [Fact]
        public void Bearbeitete_Logdatei_wird_erkannt_und_nach_Admin_Passwort_wiederhergestellt_Log_anzeigen()
        {
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                schicht_an(st, bench);
                string angezeigt = null;
                Dialoge viewer = new Dialoge((f, text) =>
                {
                    if (f is frm_passwort) return Dialoge.Ausfuellen(f, "OK", "txt_passwort", "admin");
                    // The first control of the log viewer holds the text it shows.
                    if (f is frm_log) angezeigt = f.Controls[0].Text;
                    return DialogResult.Cancel;
                });
                Ui.Run(() => Ui.Aufruf(st.frm, "tsm_schicht_log_Click", null, EventArgs.Empty), viewer);
                string vorher = log(st);
                // Opening the log is itself logged as an Admin entry, which is the line edited
                // next.
                Assert.EndsWith(";Admin;OK;Logdatei wurde geöffnet", vorher.TrimEnd());
                File.WriteAllText(st.Datei("Schichtfuehrer/schichtfuehrer_log.txt"), vorher.Replace(";Admin;", ";Niemand;"));

                // The tamper prompt is answered Yes, which restores the log and appends a restore
                // entry; the queue is empty, so no unit runs.
                Dialoge d = Auftrag("A3", new Queue<string>(), (f, text, mal) => text.Contains("LogDatei wurde manipuliert") ? DialogResult.Yes : DialogResult.Cancel);
                bestelle(st, d);
                Assert.True(d.Enthaelt("Die LogDatei wurde manipuliert."));
                // The restored log begins with the unedited text, so the edit has been undone.
                Assert.StartsWith(vorher, log(st));
                Assert.Contains(";Admin;OK;Datei wiederhergestellt", log(st));

                Ui.Run(() => Ui.Aufruf(st.frm, "tsm_schicht_log_Click", null, EventArgs.Empty), viewer);
                Assert.Contains("Datei wiederhergestellt", angezeigt);

                // Restore refused: the station is locked and no unit is tested.
                File.WriteAllText(st.Datei("Schichtfuehrer/schichtfuehrer_log.txt"), log(st).Replace(";Admin;", ";Niemand;"));
                st.ohne_programmende();
                // Answering No refuses the restore: the station stays locked and no serial prompt
                // appears.
                Dialoge nein = Auftrag("A5", new Queue<string>(new[] { "110000000000413799" }), (f, text, mal) => text.Contains("LogDatei wurde manipuliert") ? DialogResult.No : DialogResult.Cancel);
                bestelle(st, nein);
                Assert.True(nein.Enthaelt("auf Grund einer manipulierten LogDatei gesperrt"));
                Assert.False(nein.Enthaelt("Seriennummer scannen"));
            }
        }

        [Fact]
        public void Station_nach_N_fehlerhaften_Serials_gesperrt_auch_nach_Neustart_bis_Freigabe()
        {
            Station.starte_runtime();
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                // Locks after two failed units in a row.
                schicht_an(st, bench, "Sperre_nach_Fehler", "true", "Sperre_nach_Fehler_Anzahl", "2");
                Dialoge d = Auftrag("A4", new Queue<string>(new[] { "1234567890400007", "1234567890400008", "1234567890400009" }));
                bestelle(st, d);
                Assert.True(d.Enthaelt("Das Pruefsystem wurd gesperrt."));
                Assert.Equal("2", Ui.Feld<Label>(st.frm, "lbl_ges").Text);
                Assert.Equal("Sperre;true;", File.ReadAllLines(st.Datei("system.shsw"))[2]);

                // After a restart the first serial of the first order meets the lock again.
                d = Auftrag("A4", new Queue<string>(new[] { "1234567890400009" }), (f, text, mal) => f is frm_schichtfuehrer_meldung ? anmelden(f) : DialogResult.Cancel);
                // Restarts with a Dialoge in which the shift leader releases the lock at the first
                // serial; the file line then reads false again.
                st.neustart(d);
                Assert.True(d.Enthaelt("Schichtführer: Das Pruefsystem wurd gesperrt."));
                Assert.Equal("1", Ui.Feld<Label>(st.frm, "lbl_ges").Text);
                Assert.Equal("Sperre;false;", File.ReadAllLines(st.Datei("system.shsw"))[2]);
                Assert.Contains("Pruefsystemsperre \"Max Fehler hintereinander überschritten\" reset", log(st));
            }
        }

        [Fact]
        public void Ersatzbibliothek_Grenzen_und_Manipulation_des_Auftragsprotokolls()
        {
            // A fresh folder for each run; the finally block deletes it and its _sicherung copy.
            string ordner = Path.Combine(Path.GetTempPath(), "schicht_" + Guid.NewGuid().ToString("N"));
            try
            {
                Func<schichtfuehrer> neu = () => new schichtfuehrer(ordner, ordner + "_sicherung", "schicht", "1", "A5", 0, 2, 2);
                bool geaendert = false, hash_manip = false;
                string text = "";
                schichtfuehrer s = neu();
                // A new, empty folder loads with the text "OK".
                s.lade_artikel_datei(ref geaendert, ref hash_manip, ref text);
                Assert.Equal("OK", text);
                s.add_artikel("S1", true, true);
                Assert.False(s.get_err_serial("S1"));
                // One good and two failed runs of S1 mark the serial as faulty; one more failure,
                // from S2, marks the order.
                s.add_artikel("S1", false, true);
                s.add_artikel("S1", false, true);
                Assert.True(s.get_err_serial("S1"));
                Assert.False(s.err_auftrag);
                s.add_artikel("S2", false, false);
                Assert.True(s.err_auftrag);

                // A second object reads the same record; an edit of it is revealed, a deletion too.
                s = neu();
                s.lade_artikel_datei(ref geaendert, ref hash_manip, ref text);
                Assert.False(geaendert);
                Assert.True(s.err_auftrag && s.get_err_serial("S1"));
                string datei = Path.Combine(ordner, "auftrag_A5.txt");
                // After two failed S1 runs and one failed S2 run the file holds "#fehler;3";
                // changing it to 0 sets geaendert on the next load.
                File.WriteAllText(datei, File.ReadAllText(datei).Replace("#fehler;3", "#fehler;0"));
                neu().lade_artikel_datei(ref geaendert, ref hash_manip, ref text);
                Assert.True(geaendert);
                // Deleting the order file is reported as "Datei geloescht".
                File.Delete(datei);
                geaendert = false;
                neu().lade_artikel_datei(ref geaendert, ref hash_manip, ref text);
                Assert.Equal("Datei geloescht", text);
            }
            finally
            {
                foreach (string o in new[] { ordner, ordner + "_sicherung" })
                    if (Directory.Exists(o)) Directory.Delete(o, true);
            }
        }
    }
}
