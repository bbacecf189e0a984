/*
 * xUnit tests that drive the main test-station form end to end, from entering an order and a
 * serial number to writing the result file. Each test builds a Station and runs form handlers
 * through Ui.Run and Ui.Aufruf. A Dialoge callback answers every form that opens, either filling
 * in its fields or cancelling it. Instruments answer from the bench file, so tests that need other
 * hardware readings change single bench keys through Bench_Datei before connecting. The assertions
 * check the labels and fields on the main form, the texts shown in dialogs, and files under the
 * station folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pruefsystem.Editoren;
using Xunit;

namespace Pruefsystem.Tests
{
    public class AuftragTests
    {
        [Fact]
        public void Auftrag_ueber_das_Menue_erfassen()
        {
            using (Station st = new Station())
            {
                st.verbinde_geraete();
                // The device check is confirmed and the order form gets article 1006000, order
                // A4711 and quantity 2; every other form is cancelled.
                Dialoge d = new Dialoge((f, text) =>
                {
                    if (f is frm_device_check) return DialogResult.OK;
                    if (f is frm_erfassung) return Dialoge.Ausfuellen(f, "OK", "cmb_artikel", "1006000", "txt_auftrag", "A4711", "txt_menge", "2");
                    return DialogResult.Cancel;
                });
                Ui.Run(() => Ui.Aufruf(st.frm, "TSM_auftrag_Click", null, EventArgs.Empty), d);
                Assert.Equal("1006000", st.frm.lbl_Artikelnummer.Text);
                Assert.Equal("A4711", st.frm.lbl_Auftragsnummer.Text);
                Assert.Equal("2", st.frm.lbl_menge.Text);
                // Article 1006000 gives module type 18; the next test shows that 1006001 gives
                // type 19.
                Assert.Equal(18, st.frm.modul_typ);
                Assert.Equal("IO-Link HFT RTD", st.frm.artikelgewaehlt.modul_ProduktName);
                Assert.True(d.Enthaelt("Seriennummer"));
            }
        }

        [Fact]
        public void Artikel_bestimmt_Modultyp_und_muss_zum_Adapter_passen()
        {
            using (Station st = new Station())
            {
                // ignoriert starts as "" rather than null, so Assert.Null below only passes if
                // uebernehmen really ran and returned null, which it does when it accepts the
                // order.
                string unbekannt = null, falscher_adapter = null, ignoriert = "";
                Ui.Run(() =>
                {
                    Ui.Aufruf(st.frm, "lade_config_algemein");
                    Assert.Equal(17, frm_erfassung.modul_typ_von_artikel(st.frm, "1004000"));
                    Assert.Equal(12, frm_erfassung.modul_typ_von_artikel(st.frm, "1005002"));
                    Assert.Equal(21, frm_erfassung.modul_typ_von_artikel(st.frm, "1007001"));
                    // uebernehmen returns an error text when it refuses an order; the unknown
                    // article and the article that does not match adapter 27 each get their own
                    // message.
                    unbekannt = new frm_erfassung(st.frm, 27, 0).uebernehmen("9999999", "A1", "1");
                    falscher_adapter = new frm_erfassung(st.frm, 27, 0).uebernehmen("1006001", "A1", "1");
                    st.frm.artikelnummer_ignor_adapter = true;
                    ignoriert = new frm_erfassung(st.frm, 27, 0).uebernehmen("1006001", "A1", "1");
                });
                Assert.Contains("keinem Modultyp", unbekannt);
                Assert.Contains("passt nicht zum Prüfadapter", falscher_adapter);
                Assert.Null(ignoriert);
                Assert.Equal(19, st.frm.modul_typ);
            }
        }

        [Fact]
        public void Adapter_Cube_ignorieren_nimmt_den_HFT_Adapter_an()
        {
            using (Bench_Datei bench = new Bench_Datei())
            using (Station st = new Station())
            {
                // get_bit reports an input as high when its number is listed in cube.eingaenge, so
                // the cube shows the adapter coding held in ft_adapter and the order for 1006000
                // is refused.
                bench.Setze("cube.eingaenge", Bench_Datei.ft_adapter);
                st.verbinde_geraete();
                // The device check stays open for some cube cycles; a refused order is cancelled.
                Func<Dialoge> auftrag = () => new Dialoge((f, text, mal) =>
                {
                    if (f is frm_device_check) return mal == 0 ? DialogResult.None : DialogResult.OK;
                    if (f is frm_erfassung) return mal == 0 ? Dialoge.Ausfuellen(f, "OK", "cmb_artikel", "1006000", "txt_auftrag", "A4711", "txt_menge", "1") : DialogResult.Cancel;
                    return DialogResult.Cancel;
                });
                Dialoge ohne = auftrag();
                Ui.Run(() => Ui.Aufruf(st.frm, "TSM_auftrag_Click", null, EventArgs.Empty), ohne);
                Assert.True(ohne.Enthaelt("passt nicht zum Prüfadapter"));

                // The ignore menu item makes the station accept the order despite the coding;
                // after that the adapter type reads 27.
                Ui.Run(() => Ui.Aufruf(st.frm, "ignorAdapterCubeToolStripMenuItem_Click", null, EventArgs.Empty));
                Dialoge mit = auftrag();
                Ui.Run(() => Ui.Aufruf(st.frm, "TSM_auftrag_Click", null, EventArgs.Empty), mit);
                Assert.False(mit.Enthaelt("passt nicht zum Prüfadapter"));
                Assert.Equal(27, st.frm.hwd_schrank_info.adapter_typ_OT);
                Assert.Equal("1006000", st.frm.lbl_Artikelnummer.Text);
            }
        }

        [Fact]
        public void Automatischer_Ablauf_mit_erzeugter_Seriennummer_und_eigener_Startzeit()
        {
            Station.starte_runtime();
            using (Bench_Datei bench = new Bench_Datei())
            using (Station st = new Station())
            {
                // The channel 0 supply current is read back through getStromGemessen, which
                // returns the smaller of this bench value and the set current limit.
                bench.Setze("netzteil.strom.0", "0.15");
                st.verbinde_geraete();
                // The start time is taken one second early so that the timestamp written during
                // the run falls inside the InRange window.
                DateTime start = DateTime.Now.AddSeconds(-1);
                Ui.Run(() =>
                {
                    Assert.Null(new frm_erfassung(st.frm, 27, 27).uebernehmen("1006000", "A4711", "1"));
                    // Quantity 0: the loop tests one unit (it fails at its first step) and ends.
                    st.frm.lbl_menge.Text = "0";
                    Ui.Aufruf(st.frm, "autoAblaufToolStripMenuItem_Click", null, EventArgs.Empty);
                }, new Dialoge((f, text) => DialogResult.OK));
                // This is the name the result file gets for the serial number generated during the
                // run.
                string zeile = File.ReadAllLines(st.Datei("Ergebnisse/AU0000000000000000.txt")).First(z => z.StartsWith("Date_Time: "));
                // "Date_Time: " is 11 characters long, so Substring(11) leaves only the timestamp.
                Assert.InRange(DateTime.Parse(zeile.Substring(11).Trim()), start, DateTime.Now);
            }
        }

        [Fact]
        public void Seriennummer_leer_abgewiesen_sonst_abgeleitet()
        {
            using (Station st = new Station())
            {
                // cancel starts as true, so Assert.False below proves that the dialog itself
                // cleared it.
                bool cancel = true;
                Dialoge d = new Dialoge((f, text, mal) =>
                {
                    // The first time the dialog appears, OK is pressed with no serial and must be
                    // rejected; the second time, a full serial is entered.
                    if (f is frm_serial)
                        return mal == 0 ? Dialoge.Ausfuellen(f, "OK") : Dialoge.Ausfuellen(f, "OK", "txt_serial", "AB1100000000004137");
                    return DialogResult.OK;
                });
                Ui.Run(() =>
                {
                    frm_serial dlg = new frm_serial(st.frm);
                    dlg.ShowDialog();
                    cancel = dlg.cancel;
                }, d);
                Assert.True(d.Enthaelt("Bitte eine Seriennummer"));
                Assert.False(cancel);
                Assert.Equal("AB1100000000004137", st.frm.lbl_serial.Text);
                Assert.Equal("AB1100000000004137", st.frm.modul_ME_Serial);
                // modul_Serial is the last 16 characters of the 18-character entry:
                // "AB1100000000004137" loses "AB" and becomes "0000000000004137".
                Assert.Equal("0000000000004137", st.frm.modul_Serial);
            }
        }

        [Fact]
        public void Geschuetzter_Menuepunkt_nur_mit_richtigem_Passwort()
        {
            using (Station st = new Station())
            {
                Ui.Run(() => Ui.Aufruf(st.frm, "check_passwd"));
                Dialoge falsch = new Dialoge((f, text) => f is frm_passwort ? Dialoge.Ausfuellen(f, "OK", "txt_passwort", "falsch") : DialogResult.Cancel);
                // With a wrong password the protected address dialog must never appear; only the
                // refusal message is shown.
                Ui.Run(() => Ui.Aufruf(st.frm, "tsm_geraet_ip_Click", null, EventArgs.Empty), falsch);
                Assert.True(falsch.Enthaelt("Zugang verweigert!"));
                Assert.False(falsch.gesehen.Any(g => g.StartsWith("Geräteadressen")));

                Dialoge richtig = new Dialoge((f, text) => f is frm_passwort ? Dialoge.Ausfuellen(f, "OK", "txt_passwort", "admin") : DialogResult.Cancel);
                Ui.Run(() => Ui.Aufruf(st.frm, "tsm_geraet_ip_Click", null, EventArgs.Empty), richtig);
                Assert.False(richtig.Enthaelt("Zugang verweigert!"));
                Assert.True(richtig.gesehen.Any(g => g.StartsWith("Geräteadressen")));
            }
        }

        [Fact]
        public void Ergebnisdatei_je_Seriennummer()
        {
            using (Station st = new Station())
            {
                Ui.Run(() =>
                {
                    Ui.Aufruf(st.frm, "get_ausgabe_art");
                    // Two results are added for a module of type 18; each is written to the file
                    // as name, lower limit, upper limit and measured value, separated by tabs,
                    // with a trailing tab.
                    pruefungen_allg allg = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), new str_geraete_schrank(), true, new Editoren.artikel.str_artikel { modul_type = 18 });
                    allg.add_pruefergebnis("Stromaufnahme", "20 mA", "80 mA", "45 mA", true);
                    allg.add_pruefergebnis("Temperatur", "-2 °C", "2 °C", "0 °C", true);
                    st.frm.lbl_serial.Text = "110000000000413718";
                    st.frm.lbl_Auftragsnummer.Text = "A4711";
                    st.frm.lbl_Artikelnummer.Text = "1006000";
                    st.frm.geprüft_ok = true;
                    st.frm.HFT = true;
                    Ui.Aufruf(st.frm, "Pruefung_save");
                });
                // The result file is named after lbl_serial.
                string[] datei = File.ReadAllLines(st.Datei("Ergebnisse/110000000000413718.txt"));
                Assert.StartsWith("Erstellt von Prüfsystem-IO-Link", datei[0]);
                Assert.StartsWith("Date_Time: ", datei[1]);
                Assert.Contains("Serial \t110000000000413718", datei);
                Assert.Contains("Stromaufnahme\t20 mA\t80 mA\t45 mA\t", datei);
                // The file ends with the station verdict, taken from geprüft_ok together with the
                // HFT flag.
                Assert.Equal("[Station3_HFT]=[OK]", datei.Last());
            }
        }
    }
}
