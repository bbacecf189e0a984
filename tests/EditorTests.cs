/*
 * Drives the admin editors through their menu handlers. Menue runs check_passwd and then the
 * handler inside Ui.Run. Editor builds a Dialoge that answers the password prompt and passes each
 * editor form of type T to a test callback, together with mal, a counter of that form being
 * answered. Most tests enter a bad value when mal is 0, which the editor rejects, and a good value
 * on the next call. The tests then check the error text, the form's fields and the files in the
 * config directory without a restart. Zelle finds grid rows by their first cell, so the tests
 * depend on key texts, not on row order.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pruefsystem.Editoren;
using Pruefsystem.Editoren.artikel;
using Xunit;

namespace Pruefsystem.Tests
{
    /// <summary>The editors behind the admin password, opened through their menu handlers.</summary>
    public class EditorTests
    {
        /// <summary>Answers the password, lets the test work the editor, and closes message boxes.</summary>
        static Dialoge Editor<T>(Func<T, int, DialogResult?> bearbeite, string passwort = "admin") where T : Form
        {
            // The three-argument callback receives mal, so the test can choose what to enter
            // depending on how many times the editor has already been answered.
            return new Dialoge((f, text, mal) =>
            {
                // The password defaults to the one the tests use for admin access; another value
                // checks that access is refused.
                if (f is frm_passwort) return Dialoge.Ausfuellen(f, "OK", "txt_passwort", passwort);
                // Only forms of type T reach the test's callback; message boxes and other forms
                // are cancelled.
                if (f is T) return bearbeite((T)f, mal);
                return DialogResult.Cancel;
            });
        }

        /// <summary>Sets the cell in the row whose first cell is schluessel.</summary>
        static void Zelle(Form f, string schluessel, int spalte, string wert)
        {
            DataGridView t = Ui.Feld<DataGridView>(f, "tabelle");
            // First throws if no row has that key; the key is compared as a string against the
            // cell's Value.
            t.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == schluessel).Cells[spalte].Value = wert;
        }

        static void Menue(Station st, string handler, Dialoge d)
        {
            Ui.Run(() =>
            {
                // check_passwd runs before the handler, in the same Ui.Run, so the handler finds
                // the admin password already loaded.
                Ui.Aufruf(st.frm, "check_passwd");
                Ui.Aufruf(st.frm, handler, null, EventArgs.Empty);
            }, d);
        }

        [Fact]
        public void Allgemeine_Konfiguration_wirkt_sofort_und_behaelt_gueltigen_Hash()
        {
            using (Station st = new Station())
            {
                Dialoge d = Editor<frm_edit_all_config>((f, mal) =>
                {
                    // The first save enters "drei" and is rejected; the second enters 4, which is
                    // what Schichtfuehrer_serial_retry then holds.
                    Zelle(f, "Schichtfuehrer_Serial_Retry", 1, mal == 0 ? "drei" : "4");
                    Zelle(f, "Menge", 1, "false");
                    Zelle(f, "Schichtfuehrer_Passwort", 1, "neu");
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "TSM_allconfig_Click", d);
                Assert.True(d.Enthaelt("Schichtfuehrer_Serial_Retry muss eine ganze Zahl sein"));
                Assert.False(st.frm.mengen_eingabe);
                Assert.Equal(4, st.frm.Schichtfuehrer_serial_retry);
                Assert.Equal("neu", st.frm.Schichtfuehrer_Passwort);
                // The new password reaches the form but does not appear as plain text in
                // config.shsw.
                Assert.DoesNotContain("neu", File.ReadAllText(st.Datei("config.shsw")));
                bool ok = false;
                // Reloading the saved file must succeed without a tampering warning, so the hash
                // written with the save matches the new content.
                Ui.Run(() => ok = (bool)Ui.Aufruf(st.frm, "lade_config_algemein"), d);
                Assert.True(ok);
                Assert.False(d.Enthaelt("Manipulation"));
            }
        }

        [Fact]
        public void Geraeteadresse_mit_Tippfehler_wird_abgewiesen()
        {
            using (Station st = new Station())
            {
                // Fills the device names first so the editor has the row keyed "LXI Matrix - Multi
                // IO".
                Ui.Run(() => Ui.Aufruf(st.frm, "fuelle_geraete_name"));
                Dialoge d = Editor<frm_edit_geraete_ip>((f, mal) =>
                {
                    // "127.0.0" has only three parts and is rejected with a message quoting it;
                    // the second call enters a full address.
                    Zelle(f, "LXI Matrix - Multi IO", 1, mal == 0 ? "127.0.0" : "127.0.0.2");
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "tsm_geraet_ip_Click", d);
                Assert.True(d.Enthaelt("Ungültige IP-Adresse für LXI Matrix - Multi IO: \"127.0.0\""));
                // Index 1 of device_ip belongs to that device, and the value is there immediately
                // after the save.
                Assert.Equal("127.0.0.2", st.frm.device_ip.Items[1]);
                // The save writes back exactly six lines.
                Assert.Equal(6, File.ReadAllLines(st.Datei("geräte_adresse.shsw")).Length);
            }
        }

        [Fact]
        public void Ausgabe_schaltet_Datei_und_Datenbank_um()
        {
            using (Station st = new Station())
            {
                // Switches on flags in the file so the editor has something to switch off, then
                // reloads the settings.
                File.WriteAllText(st.Datei("ausgabe.shsw"), File.ReadAllText(st.Datei("ausgabe.shsw")).Replace("Station3_HFT#0", "Station3_HFT#1").Replace("Fehler#0#1#0#", "Fehler#1#1#1#"));
                Ui.Run(() => Ui.Aufruf(st.frm, "get_ausgabe_art"));
                // With these settings loaded, a missing serial file counts as not acceptable.
                Assert.False(st.frm.check_serialfile("fehlt"));
                Dialoge d = Editor<frm_edit_ausgabe>((f, mal) =>
                {
                    foreach (string flag in new[] { "Datei muss vorhanden sein (1/0)", "Valdalio-DB Laser (1/0)", "Valdalio-DB Einzelergebnisse (1/0)", "Valdalio-DB nur Gute (1/0)" })
                        Zelle(f, flag, 1, "0");
                    Zelle(f, "Datei (1/0)", 1, "0");
                    Zelle(f, "Datenbank (1/0)", 1, "1");
                    // "eins" is rejected as the provider; the second save stores 2 in the form's
                    // private provider field.
                    Zelle(f, "Valdalio-DB Provider", 1, mal == 0 ? "eins" : "2");
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "ausgabePrüfberichtToolStripMenuItem_Click", d);
                Assert.True(d.Enthaelt("Provider der Valdalio-DB muss eine Zahl sein"));
                Assert.False(st.frm.ausgabe_File);
                Assert.True(st.frm.ausgabe_Database);
                Assert.Equal(2, Ui.Feld<int>(st.frm, "provider"));
                Assert.Equal("Ausgabe#0#1#0#0", File.ReadAllLines(st.Datei("ausgabe.shsw"))[1]);
                Assert.False(st.frm.ausgabe_file_vorhanden || st.frm.ausgabe_valdalio_db_laser || st.frm.ausgabe_valdalio_db_enzel || st.frm.ausgabe_valdalio_db_only_good);
            }
        }

        [Fact]
        public void Toleranz_geaendert_liest_die_Pruefung_neu_laden_oeffnet_erneut()
        {
            using (Station st = new Station())
            {
                // Line count before editing; saving one tolerance must not add or drop lines.
                int zeilen = File.ReadAllLines(st.Datei("pruef_config_io_link_rtd.shsw")).Length;
                // Collects each distinct editor instance; "Neu laden" opens a new one, and the
                // second instance ends the run by being cancelled.
                var offen = new System.Collections.Generic.List<Form>();
                Dialoge d = Editor<frm_edit_toleranzen>((f, mal) =>
                {
                    if (!offen.Contains(f)) offen.Add(f);
                    if (offen.Count == 2) return DialogResult.Cancel;
                    // Third call: both saves are done, so reload.
                    if (mal == 2) return Dialoge.Ausfuellen(f, "Neu laden");
                    Ui.Feld<ComboBox>(f, "cmb_datei").SelectedItem = "pruef_config_io_link_rtd.shsw";
                    // Row keyed "2", column 3: "O,1" starts with the letter O and is rejected;
                    // "0.01" is saved.
                    Zelle(f, "2", 3, mal == 0 ? "O,1" : "0.01");
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "tsm_toleranzenm_Click", d);
                Assert.True(d.Enthaelt("Min, Max und Wartezeit müssen Zahlen sein (Nr 2"));
                Assert.Equal(2, offen.Count);
                Assert.Equal(zeilen, File.ReadAllLines(st.Datei("pruef_config_io_link_rtd.shsw")).Length);
                Tuple<string, double, double, int> t = null;
                Ui.Run(() => t = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), new str_geraete_schrank(), true, new str_artikel { modul_type = 18 }).get_toleranz(2));
                // Reading tolerance 2 back gives the saved 0.01 as the second number.
                Assert.Equal(Tuple.Create("Stromaufnahme [A]", 0.02, 0.01, 200), t);
            }
        }

        [Fact]
        public void Pruefkonstanten_immer_98_Zeilen()
        {
            using (Station st = new Station())
            {
                // Cuts the parameter file to 97 lines; saving in the editor must write 98 again.
                File.WriteAllLines(st.Datei("pruef_config_parameter.shsw"), File.ReadAllLines(st.Datei("pruef_config_parameter.shsw")).Take(97));
                Dialoge d = Editor<frm_edit_pruefkonstanten>((f, mal) =>
                {
                    // Row 15, column 2: "hundert" is rejected as no number; 110 is saved.
                    Zelle(f, "15", 2, mal == 0 ? "hundert" : "110");
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "ZSM_edit_pruefkonstanten_Click", d);
                Assert.True(d.Enthaelt("Keine Zahl in Zeile 15"));
                bool ok = false;
                double wert = 0;
                Ui.Run(() =>
                {
                    // check_parameter accepts the rewritten file, and get_paramter(15) reads back
                    // the 110.
                    ok = (bool)Ui.Aufruf(st.frm, "check_parameter");
                    wert = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), new str_geraete_schrank(), true, new str_artikel { modul_type = 0 }).get_paramter(15);
                });
                Assert.True(ok);
                Assert.Equal(110, wert);
            }
        }

        [Fact]
        public void Neuer_Artikel_ist_sofort_bestellbar()
        {
            using (Station st = new Station())
            {
                Ui.Run(() => Ui.Aufruf(st.frm, "lade_config_algemein"));
                Dialoge d = Editor<frm_artikel_editor>((f, mal) =>
                {
                    DataGridView t = Ui.Feld<DataGridView>(f, "tabelle");
                    // First pass: a new article whose DeviceID contains G, which is not hex, so
                    // the save is rejected with the article and its row named.
                    if (mal == 0)
                    {
                        t.Rows.Add("1006009", "13", "00-11-G2", "01-2F", "false", "Valdalio", "www.valdalio.example", "RTD neu", "1006009", "IO-Link RTD neu", "HW02", "");
                        return Dialoge.Ausfuellen(f, "Speichern");
                    }
                    // Second pass: corrects the DeviceID, changes column 10 of 1006000 to HW03,
                    // and deletes 1001000 through the Löschen button before saving.
                    Zelle(f, "1006009", 2, "00-11-22");
                    Zelle(f, "1006000", 10, "HW03");
                    t.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == "1001000").Selected = true;
                    Dialoge.Knopf(f, "Löschen").PerformClick();
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "TSM_edit_artikel_Click", d);
                Assert.True(d.Enthaelt("Artikel \"1006009\" (Zeile " ) && d.Enthaelt("DeviceID \"00-11-G2\" ist kein Hex-Wert"));
                // lade_artikel reads the file again, so these checks show the changes were written
                // to disk.
                Assert.DoesNotContain("1001000", frm_erfassung.lade_artikel(st.config_dir).Keys);
                Assert.Equal("HW03", frm_erfassung.lade_artikel(st.config_dir)["1006000"].modul_HardwareRevision);

                // The module type comes from the general configuration's list.
                d = Editor<frm_edit_all_config>((f, mal) =>
                {
                    // The new article is added to this list, and its module type comes from the
                    // list.
                    Zelle(f, "HFT_AIN_RDT", 1, "1006000;1006009");
                    return Dialoge.Ausfuellen(f, "Speichern");
                });
                Menue(st, "TSM_allconfig_Click", d);
                string fehler = "";
                // uebernehmen returns null when the article is accepted; DeviceID "00-11-22" is
                // parsed pair by pair into the bytes 0x00, 0x11 and 0x22.
                Ui.Run(() => fehler = new frm_erfassung(st.frm, 27, 27).uebernehmen("1006009", "A1", "1"));
                Assert.Null(fehler);
                Assert.Equal(18, st.frm.modul_typ);
                Assert.Equal(new byte[] { 0x00, 0x11, 0x22 }, st.frm.artikelgewaehlt.modul_DeviceID);
            }
        }

        [Fact]
        public void Neues_Admin_Passwort_zweimal_und_ab_sofort_verlangt()
        {
            using (Station st = new Station())
            {
                // The first call repeats the password with a typo, which is rejected; the second
                // repeats it correctly.
                Dialoge d = Editor<frm_edit_admin_passwd>((f, mal) =>
                    Dialoge.Ausfuellen(f, "OK", "txt_passwort", "geheim", "txt_wiederholung", mal == 0 ? "gehiem" : "geheim"));
                Menue(st, "tsm_edit_admin_paswd_Click", d);
                Assert.True(d.Enthaelt("Die Passwörter stimmen nicht überein."));
                Assert.Equal("geheim", st.frm.passwd);

                // The old admin password is now refused at once.
                d = Editor<frm_edit_geraete_ip>((f, mal) => DialogResult.Cancel, "admin");
                Menue(st, "tsm_geraet_ip_Click", d);
                Assert.True(d.Enthaelt("Zugang verweigert!"));
            }
        }

        [Fact]
        public void Erster_Start_mit_leerem_Konfigurationsordner_fuehrt_durch_die_Editoren()
        {
            Station.starte_runtime();
            // Starts with an empty config folder, so each missing file is reported and its editor
            // opens during start.
            using (Station st = new Station(leer: true))
            {
                string[] geraete = null;
                Dialoge d = new Dialoge((f, text) =>
                {
                    if (f is frm_passwort) return Dialoge.Ausfuellen(f, "OK", "txt_passwort", "test");
                    if (f is frm_edit_toleranzen)
                    {
                        ComboBox datei = Ui.Feld<ComboBox>(f, "cmb_datei");
                        // Selects each tolerance file in turn and saves it, so every file in the
                        // list is created.
                        for (int i = 0; i < datei.Items.Count; i++)
                        {
                            datei.SelectedIndex = i;
                            Dialoge.Knopf(f, "Speichern").PerformClick();
                        }
                        return DialogResult.Cancel;
                    }
                    // The other table editors are saved as opened, which writes their files.
                    if (f is frm_edit_tabelle) return Dialoge.Ausfuellen(f, "Speichern");
                    if (f is frm_device_check)
                        geraete = Ui.Feld<ListView>(f, "lst_geraete").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
                    return DialogResult.Cancel;
                });
                st.starte(d);
                // Each missing file was reported and its editor opened.
                Assert.All(new[] { "allgemeine Konfiguration", "Geräteadressen", "Ausgabenkonfigurationsdatei", "Prüftoleranzen" }, m => Assert.True(d.Enthaelt(m), m));
                Assert.False(d.Enthaelt("Konnte nicht alle Konfigurationen finden"));
                // Seven devices report a working connection with the files the editors created.
                Assert.Equal(7, geraete.Count(g => g == "Verbindung hergestellt"));
                Assert.Equal(98, File.ReadAllLines(st.Datei("pruef_config_parameter.shsw")).Length);
            }
        }
    }
}
