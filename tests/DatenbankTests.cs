/*
 * Checks what a saved test result writes to a local PostgreSQL database and a MySQL production
 * database, the printed test report, and the error messages shown when a server is unreachable.
 * Each test opens a Station and rewrites its ausgabe.shsw through ausgabe to choose the outputs
 * and server addresses. It then runs speichere, which saves a simulated test on the UI thread
 * while a Dialoge records or answers every dialog. pg and my then query the servers directly, with
 * the serial bound as a parameter, to see what the save wrote. Each serial is a two-letter test
 * tag plus serial_basis, so every run writes new rows.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Npgsql;
using System.Windows.Forms;
using Xunit;

namespace Pruefsystem.Tests
{
    /// <summary>The result outputs against the servers .ci/run starts (datenbanken.sh).</summary>
    public class DatenbankTests
    {
        /// <summary>
        /// Ticks with the first four digits cut off: the tail changes on every run, so serials from
        /// earlier runs are not found again, and the cut keeps the serial shorter.
        /// </summary>
        static readonly string serial_basis = DateTime.Now.Ticks.ToString().Substring(4);

        /// <summary>ausgabe.shsw with the given output flags and production-database flags (laser, single results, only good).</summary>
        static void ausgabe(Station st, string flags, string valdalio_flags = "0#0#0", string pg_adresse = "127.0.0.1", string valdalio_server = "127.0.0.1")
        {
            // Lines are replaced by index, so the file must already have at least six lines in
            // this order; all other lines are written back unchanged.
            string[] z = File.ReadAllLines(st.Datei("ausgabe.shsw"));
            // Four output switches. The tests show the second one selecting the local database and
            // the fourth the production database.
            z[1] = "Ausgabe#" + flags;
            z[3] = "Datenbank#" + pg_adresse + "#pruefsystem#pruefsystem#pruefsystem#5432";
            // The config directory and the three production flags from valdalio_flags, which are
            // laser, single results and only good, go in the middle of the line; "1#1#0" turns on
            // laser rows and single results.
            z[5] = "ValdalioDB#" + valdalio_server + "#pruefsystem#pruefsystem#mtsdb#10#" + st.config_dir + "#" + valdalio_flags + "#1";
            File.WriteAllLines(st.Datei("ausgabe.shsw"), z);
        }

        /// <summary>Two result rows of a unit, then Pruefung_save as after a test.</summary>
        static Dialoge speichere(Station st, string serial, bool ok, string ist2 = "45 mA", int weitere_schritte = 0)
        {
            // d collects the text of every dialog shown during the save; the tests use d.gesehen
            // and d.Enthaelt to check for errors.
            Dialoge d = Dialoge.Abbrechen();
            Ui.Run(() =>
            {
                // get_ausgabe_art runs first so the form works from the settings that ausgabe has
                // just written.
                Ui.Aufruf(st.frm, "get_ausgabe_art");
                pruefungen_allg allg = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), new str_geraete_schrank(), true, new Editoren.artikel.str_artikel { modul_type = 18 });
                // The Temperatur row always passes. Stromaufnahme takes ist2 and ok, so one call
                // can produce a good or a bad unit.
                allg.add_pruefergebnis("Temperatur", "-2 °C", "2 °C", "0,5 °C", true);
                allg.add_pruefergebnis("Stromaufnahme", "20 mA", "80 mA", ist2, ok);
                // Extra rows "Schritt 1" to "Schritt n", each with min 0, max 10 and actual 5. The
                // printing test uses them to make the report longer than a page.
                for (int i = 1; i <= weitere_schritte; i++)
                    allg.add_pruefergebnis("Schritt " + i, "0", "10", "5", true);
                // Serial, order and article are set on the form before Pruefung_save; the serial
                // is the key the queries below search for.
                st.frm.lbl_serial.Text = serial;
                st.frm.lbl_Auftragsnummer.Text = "A4711";
                st.frm.lbl_Artikelnummer.Text = "1006000";
                st.frm.geprüft_ok = ok;
                // HFT together with a good unit gives the extra laser test case that the
                // production test counts.
                st.frm.HFT = true;
                Ui.Aufruf(st.frm, "Pruefung_save");
            }, d);
            return d;
        }

        static object pg(string sql, string serial)
        {
            using (NpgsqlConnection c = new NpgsqlConnection("Host=127.0.0.1;Username=pruefsystem;Password=pruefsystem;Database=pruefsystem"))
            {
                c.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
                {
                    cmd.Parameters.AddWithValue("s", serial);
                    return cmd.ExecuteScalar();
                }
            }
        }

        static object my(string sql, string serial)
        {
            using (MySqlConnection c = new MySqlConnection("Server=127.0.0.1;User ID=pruefsystem;Password=pruefsystem;Database=mtsdb;SslMode=Disabled"))
            {
                c.Open();
                using (MySqlCommand cmd = new MySqlCommand(sql, c))
                {
                    cmd.Parameters.AddWithValue("@s", serial);
                    return cmd.ExecuteScalar();
                }
            }
        }

        [Fact]
        public void Lokale_Datenbank_erhaelt_Produkt_und_Schritte()
        {
            using (Station st = new Station())
            {
                string serial = "PG" + serial_basis;
                ausgabe(st, "0#1#0#0");
                Dialoge d = speichere(st, serial, true);
                Assert.Empty(d.gesehen);
                Assert.Equal(true, pg("SELECT ok FROM pruefsystem.produkt WHERE serial = @s", serial));
                // One ergebnis row for each add_pruefergebnis call in speichere.
                Assert.Equal(2L, pg("SELECT count(*) FROM pruefsystem.ergebnis e JOIN pruefsystem.produkt p ON p.id = e.produkt_id WHERE p.serial = @s", serial));
                // One entry per step, each followed by a comma: both rows passed, so the value is
                // "1,1,".
                Assert.Equal("1,1,", pg("SELECT ok_nio FROM pruefsystem.produkt WHERE serial = @s", serial));

                // The viewer behind the password lists it first, with its steps.
                string oben = null;
                string[] schritte = null;
                // Answers the password prompt, then reads the viewer's product list, selects its
                // first row and reads the step names shown for that row.
                Dialoge viewer = new Dialoge((f, text) =>
                {
                    if (f is frm_passwort) return Dialoge.Ausfuellen(f, "OK", "txt_passwort", "admin");
                    if (!(f is Pruefsystem.Dialoge.frm_database)) return DialogResult.Cancel;
                    ListView produkte = Ui.Feld<ListView>(f, "lst_produkte");
                    // SubItems[1] is the column that holds the serial, as the assertion against
                    // serial shows.
                    oben = produkte.Items[0].SubItems[1].Text;
                    produkte.Items[0].Selected = true;
                    schritte = Ui.Feld<ListView>(f, "lst_schritte").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                    return DialogResult.Cancel;
                });
                // check_passwd runs before the menu handler, as in the other menu tests, and both
                // run inside one Ui.Run so the viewer dialog is answered.
                Ui.Run(() => { Ui.Aufruf(st.frm, "check_passwd"); Ui.Aufruf(st.frm, "datenbankToolStripMenuItem_Click", null, EventArgs.Empty); }, viewer);
                Assert.Equal(serial, oben);
                Assert.Equal(new[] { "Temperatur", "Stromaufnahme" }, schritte);
            }
        }

        [Fact]
        public void Produktionsdatenbank_erhaelt_Protokoll_Testfaelle_Schritte_und_Produkt()
        {
            using (Station st = new Station())
            {
                string serial = "MY" + serial_basis;
                ausgabe(st, "0#0#0#1", "1#1#0");
                // The actual value has 33 digits. The production table keeps only 28 of them,
                // "1234567890123456789012345678", as the assertion on Stromaufnahme shows.
                Dialoge d = speichere(st, serial, true, "123456789012345678901234567890123 mA");
                Assert.Empty(d.gesehen);
                // One protocol row per saved unit.
                Assert.Equal(1L, Convert.ToInt64(my("SELECT count(*) FROM test_protocol WHERE serial = @s", serial)));
                // Laser row (HFT, good) and the two single results.
                Assert.Equal(3L, Convert.ToInt64(my("SELECT count(*) FROM test_case c JOIN test_protocol p ON p.id = c.protocol_id WHERE p.serial = @s", serial)));
                Assert.Equal("1234567890123456789012345678", my("SELECT s.ist FROM test_step s JOIN test_case c ON c.id = s.case_id JOIN test_protocol p ON p.id = c.protocol_id WHERE p.serial = @s AND s.name = 'Stromaufnahme'", serial));
                // "0,5 °C" is split: the number "0,5" goes into ist, and the unit, with its
                // leading space, goes into the constant table that constant_id refers to.
                Assert.Equal("0,5", my("SELECT s.ist FROM test_step s JOIN test_case c ON c.id = s.case_id JOIN test_protocol p ON p.id = c.protocol_id WHERE p.serial = @s AND s.name = 'Temperatur'", serial));
                Assert.Equal(" °C", my("SELECT k.name FROM test_step s JOIN constant k ON k.id = s.constant_id JOIN test_case c ON c.id = s.case_id JOIN test_protocol p ON p.id = c.protocol_id WHERE p.serial = @s AND s.name = 'Temperatur'", serial));
                // The production database also gets a produkt row, with ok set for the good unit.
                Assert.Equal(1L, Convert.ToInt64(my("SELECT count(*) FROM produkt WHERE serial = @s AND ok", serial)));
            }
        }

        [Fact]
        public void Nur_gute_Einheiten_und_ohne_Einzelergebnisse()
        {
            using (Station st = new Station())
            {
                string serial = "OG" + serial_basis;
                // Production output with only "only good" enabled: laser rows and single results
                // are both off.
                ausgabe(st, "0#0#0#1", "0#0#1");
                // A bad unit writes no protocol. The same serial saved again as good writes
                // exactly one protocol, which has no test cases.
                speichere(st, serial, false);
                Assert.Equal(0L, Convert.ToInt64(my("SELECT count(*) FROM test_protocol WHERE serial = @s", serial)));
                speichere(st, serial, true);
                Assert.Equal(1L, Convert.ToInt64(my("SELECT count(*) FROM test_protocol WHERE serial = @s", serial)));
                Assert.Equal(0L, Convert.ToInt64(my("SELECT count(*) FROM test_case c JOIN test_protocol p ON p.id = c.protocol_id WHERE p.serial = @s", serial)));
            }
        }

        [Fact]
        public void Pruefbericht_mit_Unterschriftsfeld_geht_an_den_Drucker()
        {
            using (Station st = new Station())
            {
                // CUPS-PDF writes to ~/PDF of the job's user as the system knows it (the test host's HOME is its own).
                System.Diagnostics.Process p = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sh", "-c \"getent passwd $(id -u) | cut -d: -f6\"") { RedirectStandardOutput = true, UseShellExecute = false });
                // getent returns the home directory of the current user id, and CUPS-PDF writes
                // its PDF folder there.
                string ordner = Path.Combine(p.StandardOutput.ReadToEnd().Trim(), "PDF");
                // Counting the files first lets the test spot the new file even if the folder
                // already holds older PDFs.
                int vorher = Directory.Exists(ordner) ? Directory.GetFiles(ordner).Length : 0;
                ausgabe(st, "1#0#0#0");
                // Longer than a page: every row, the verdict and the signature line, each above the bottom margin.
                Dialoge d = speichere(st, "PB" + serial_basis, true, weitere_schritte: 100);
                Assert.Empty(d.gesehen);
                // Waits at most 40 × 250 ms = 10 s for the file count to change.
                for (int i = 0; i < 40 && (!Directory.Exists(ordner) || Directory.GetFiles(ordner).Length == vorher); i++)
                    System.Threading.Thread.Sleep(250);
                Assert.Equal(vorher + 1, Directory.GetFiles(ordner).Length);
                // Gives the printer time to finish writing the file that has just appeared before
                // it is read.
                System.Threading.Thread.Sleep(1000);
                string pdf = new DirectoryInfo(ordner).GetFiles().OrderBy(f => f.LastWriteTime).Last().FullName;
                // Runs pdftotext with the given option; "-" sends the text to standard output,
                // which is read in full.
                Func<string, string> pdftotext = art => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("pdftotext", art + " \"" + pdf + "\" -") { RedirectStandardOutput = true, UseShellExecute = false }).StandardOutput.ReadToEnd();
                string text = pdftotext("-layout");
                // pdftotext ends each page with a form feed, so more than one form feed means the
                // 102 rows ran onto a second page.
                Assert.True(text.Count(c => c == '\f') > 1);
                // In layout mode each added row shows its name, min, max and actual value in
                // columns, separated by spaces.
                for (int i = 1; i <= 100; i++) Assert.Matches("Schritt " + i + " +0 +10 +5", text);
                Assert.Matches("Ergebnis: +i\\.O\\.", text);
                Assert.Contains("Unterschrift:", text);
                // The -bbox output is split at its page tags; Skip(1) drops the header that comes
                // before the first page.
                foreach (string seite in pdftotext("-bbox").Split(new[] { "<page " }, StringSplitOptions.None).Skip(1))
                {
                    double hoehe = double.Parse(Regex.Match(seite, "height=\"([0-9.]+)\"").Groups[1].Value, CultureInfo.InvariantCulture);
                    // yMax is the lower edge of a word, measured from the top. On a page 842
                    // points high, every word must end above 772 to leave a bottom margin of more
                    // than 70 points.
                    foreach (Match wort in Regex.Matches(seite, "yMax=\"([0-9.]+)\">([^<]*)<"))
                        Assert.True(hoehe - double.Parse(wort.Groups[1].Value, CultureInfo.InvariantCulture) > 70, wort.Groups[2].Value + " unter dem Rand");
                }
            }
        }

        [Fact]
        public void Gestoppter_Server_gibt_die_Fehlermeldung_des_Programms()
        {
            using (Station st = new Station())
            {
                // Both outputs are on, and both addresses use port 1 on localhost, where nothing
                // listens, so both connections fail.
                ausgabe(st, "0#1#0#1", "0#0#0", "127.0.0.1:1", "127.0.0.1:1");
                Dialoge d = speichere(st, "ST" + serial_basis, true);
                Assert.True(d.Enthaelt("Datenbankfehler: "));
                Assert.True(d.Enthaelt("Valdalio Datenbankfehler"));
            }
        }

        [Fact]
        public void Mac_Suche_ueber_die_Stationen_und_Verbindungspruefung()
        {
            using (Station st = new Station())
            {
                ausgabe(st, "0#0#0#0");
                // A row inserted directly with a known MAC, which the MAC search must find by its
                // serial.
                my("INSERT INTO test_protocol (station_nr, serial, mac, ok) VALUES ('52', @s, '00:11:22:33:44:55', 1)", "110000000000413718");
                // Runs the MAC search, the connection close and the info handlers in that order,
                // entering the given password at the prompt and cancelling every other dialog.
                Func<string, Dialoge> menue = passwort =>
                {
                    Dialoge d = new Dialoge((f, text) => f is frm_passwort ? Dialoge.Ausfuellen(f, "OK", "txt_passwort", passwort) : DialogResult.Cancel);
                    Ui.Run(() =>
                    {
                        Ui.Aufruf(st.frm, "get_ausgabe_art");
                        Ui.Aufruf(st.frm, "check_passwd");
                        Ui.Aufruf(st.frm, "valdalioDBMacToolStripMenuItem_Click", null, EventArgs.Empty);
                        Ui.Aufruf(st.frm, "dbcloseToolStripMenuItem_Click", null, EventArgs.Empty);
                        Ui.Aufruf(st.frm, "valdalioDBInfoToolStripMenuItem_Click", null, EventArgs.Empty);
                    }, d);
                    return d;
                };
                // The database user and password are shown only after the admin password.
                Dialoge verweigert = menue("falsch");
                // With the wrong password, exactly two of the handlers show the refusal.
                Assert.Equal(2, verweigert.gesehen.Count(g => g.Contains("Zugang verweigert!")));
                Assert.False(verweigert.Enthaelt("Passwd:"));
                Dialoge gut = menue("admin");
                Assert.True(gut.Enthaelt("Ergebnis: '00:11:22:33:44:55'\nFehler: False"));
                Assert.True(gut.Enthaelt("Link: True"));
                Assert.True(gut.Enthaelt("Passwd: pruefsystem"));

                // Changes the password field of the production line, so the same menu run must
                // report an error and a failed link.
                File.WriteAllText(st.Datei("ausgabe.shsw"), File.ReadAllText(st.Datei("ausgabe.shsw")).Replace("#pruefsystem#pruefsystem#mtsdb#", "#pruefsystem#falsch#mtsdb#"));
                Dialoge falsch = menue("admin");
                Assert.True(falsch.Enthaelt("Fehler: True"));
                Assert.True(falsch.Enthaelt("Link: False"));
            }
        }
    }
}
