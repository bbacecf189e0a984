/*
 * Tests the start-up path of the main form: configuration loading with its hash check, the
 * parameter and address files, the cube adapter coding, the light-curtain message, and the parsing
 * and formatting of tolerances. Most tests call form methods by name through Ui.Aufruf inside
 * Ui.Run, with a Dialoge that answers dialogs and keeps their texts. They then change a file in
 * the station's config folder and call again to see the rejection message. Bench_Datei gives a
 * test its own copy of a bench template and points PRUEF_BENCH at it until it is disposed; each
 * Setze replaces one key and moves the file's write time forward.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DeviceLib;
using IO_Adapter;
using Pruefsystem.Editoren.artikel;
using Xunit;

namespace Pruefsystem.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_verifiziert_Konfiguration_verbindet_Geraete_und_zeigt_Geraetecheck()
        {
            // starte shows the form, and its load handler connects the devices, which needs the
            // runtime process.
            Station.starte_runtime();
            using (Station st = new Station())
            {
                string[] zeilen = null;
                // Only the device-check form's list is captured, as name|status rows from column
                // 2. Returning Cancel answers that dialog and any other one.
                Dialoge d = new Dialoge((f, text) =>
                {
                    if (f is frm_device_check)
                        zeilen = Ui.Feld<ListView>(f, "lst_geraete").Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[2].Text).ToArray();
                    return DialogResult.Cancel;
                });
                st.starte(d);
                Assert.Equal(7, zeilen.Length);
                Assert.All(zeilen, z => Assert.EndsWith("|Verbindung hergestellt", z));
                Assert.Equal(6, st.frm.device_ip.Items.Count);
                Assert.Contains("1001000", st.frm.lst_hft_ain_multi);
                // Every dialog text starts with Gerätecheck, so no other dialog appeared during
                // start.
                Assert.All(d.gesehen, g => Assert.StartsWith("Gerätecheck", g));
            }
        }

        [Fact]
        public void Allgemeine_Konfiguration_nur_mit_passendem_Hash()
        {
            using (Station st = new Station())
            {
                bool ok = false;
                Ui.Run(() => ok = (bool)Ui.Aufruf(st.frm, "lade_config_algemein"));
                Assert.True(ok);
                Assert.True(st.frm.mengen_eingabe);

                // Only the case of one value changes, so the bytes no longer match the stored hash
                // line, and loading must refuse with a message naming Manipulation.
                File.WriteAllText(st.Datei("config.shsw"), File.ReadAllText(st.Datei("config.shsw")).Replace("Menge;true;", "Menge;trUe;"));
                Dialoge d = Dialoge.Abbrechen();
                Ui.Run(() => ok = (bool)Ui.Aufruf(st.frm, "lade_config_algemein"), d);
                Assert.False(ok);
                Assert.True(d.Enthaelt("Manipulation"));
            }
        }

        [Fact]
        public void Parameterdatei_braucht_98_Zeilen_und_Geraeteadressen_sechs()
        {
            using (Station st = new Station())
            {
                bool parameter = false, adressen = false;
                Ui.Run(() =>
                {
                    parameter = (bool)Ui.Aufruf(st.frm, "check_parameter");
                    adressen = (bool)Ui.Aufruf(st.frm, "fuelle_geraete_addressen");
                });
                Assert.True(parameter);
                Assert.True(adressen);
                // Entry index 4 holds the fifth address line as written in geräte_adresse.shsw.
                Assert.Equal("127.0.0.1,5025,16", st.frm.device_ip.Items[4]);

                // Dropping the first parameter line and keeping only five address lines makes both
                // checks return false. One Dialoge collects the messages of both calls.
                File.WriteAllLines(st.Datei("pruef_config_parameter.shsw"), File.ReadAllLines(st.Datei("pruef_config_parameter.shsw")).Skip(1));
                File.WriteAllLines(st.Datei("geräte_adresse.shsw"), File.ReadAllLines(st.Datei("geräte_adresse.shsw")).Take(5));
                Dialoge d = Dialoge.Abbrechen();
                Ui.Run(() =>
                {
                    parameter = (bool)Ui.Aufruf(st.frm, "check_parameter");
                    adressen = (bool)Ui.Aufruf(st.frm, "fuelle_geraete_addressen");
                }, d);
                Assert.False(parameter);
                Assert.False(adressen);
                Assert.True(d.Enthaelt("Geräteadressen"));
            }
        }

        [Fact]
        public void Adaptercodierung_der_Cube_Eingaenge_erkennt_HFT_FT_und_unbekannt()
        {
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                // The cube is connected here and stored in the form's device structure by field
                // name, in place of verbinde_geraete.
                murr_cube_20 cube = new murr_cube_20("127.0.0.1", 80);
                st.frm.hwd_schrank_info = new str_schrank { adapter_bin_OT = "000000000", adapter_bin_UT = "000000000" };
                Ui.Setze(st.frm, "hwd_schrank_geraete", new str_geraete_schrank { dev_cube = cube });

                // The coding is written before Connect, so the cube reads the FT inputs.
                bench.Setze("cube.eingaenge", Bench_Datei.ft_adapter);
                cube.Connect();
                Ui.Run(() => Ui.Aufruf(st.frm, "check_cube_adapter_UT_OT"));
                // Binary 000011100 is 16+8+4 = 28, the adapter type expected on both sides.
                Assert.Equal("000011100", st.frm.hwd_schrank_info.adapter_bin_OT);
                Assert.Equal(28, st.frm.hwd_schrank_info.adapter_typ_OT);
                Assert.Equal(28, st.frm.hwd_schrank_info.adapter_typ_UT);

                Ui.Run(() => st.frm.check_cube_adapter());
                Assert.Equal("IO-Link FT", Ui.Feld<Label>(st.frm, "lbl_adapter").Text);

                // The code is changed directly, without the cube: 000000101 is type 5, which
                // check_cube_adapter reports as a missing adapter.
                st.frm.hwd_schrank_info.adapter_bin_OT = "000000101";
                Dialoge d = Dialoge.Abbrechen();
                Ui.Run(() => st.frm.check_cube_adapter(), d);
                Assert.Equal(5, st.frm.hwd_schrank_info.adapter_typ_OT);
                Assert.True(d.Enthaelt("Fehlender Adapter"));
            }
        }

        [Fact]
        public void Lichtvorhang_meldet_sich_einmal_bis_quittiert()
        {
            using (Station st = new Station())
            using (Bench_Datei bench = new Bench_Datei())
            {
                murr_cube_20 cube = new murr_cube_20("127.0.0.1", 80);
                cube.Connect();
                st.frm.hwd_schrank_info = new str_schrank { adapter_bin_OT = "000000000", adapter_bin_UT = "000000000", lichtvorhang_unterbrochen = true };
                Ui.Setze(st.frm, "hwd_schrank_geraete", new str_geraete_schrank { dev_cube = cube });
                DateTime beginn = DateTime.Now;
                // A set of forms counts distinct dialogs, so repeated callbacks on the same
                // message count once.
                var meldungen = new System.Collections.Generic.HashSet<Form>();
                Dialoge d = new Dialoge((f, text) =>
                {
                    meldungen.Add(f);
                    // For the first 1500 ms the callback only records the form and returns null.
                    // After that it clears the curtain flag and cancels.
                    if ((DateTime.Now - beginn).TotalMilliseconds < 1500) return null;
                    st.frm.hwd_schrank_info.lichtvorhang_unterbrochen = false;
                    return DialogResult.Cancel;
                });
                Timer timer = Ui.Feld<Timer>(st.frm, "trm_input");
                Ui.Run(() =>
                {
                    timer.Start();
                    // The tick handler is called directly while the timer runs; Assert.Single then
                    // shows that one message form stayed up until it was acknowledged.
                    Ui.Aufruf(st.frm, "trm_input_Tick", null, EventArgs.Empty);
                    timer.Stop();
                }, d);
                Assert.Single(meldungen);
                Assert.True(d.Enthaelt("Lichtvorhang wurde unterbrochen!"));
            }
        }

        [Fact]
        public void Toleranzen_und_Praefixe_unter_deutscher_Kultur()
        {
            using (Station st = new Station())
            {
                string[] tol = File.ReadAllLines(st.Datei("pruef_config_io_link_rtd.shsw"));
                // The tolerance line mixes a point and a comma as decimal separators; both must
                // parse to 0.5 and 1.5 under German culture.
                tol[1] = "1;Strom UA;0.5;1,5;250";
                File.WriteAllLines(st.Datei("pruef_config_io_link_rtd.shsw"), tol);
                st.frm.einheiten_komma_stellen = 3;
                Tuple<string, double, double, int> t = null;
                string mit = null, ohne = null;
                Ui.Run(() =>
                {
                    str_artikel artikel = new str_artikel { modul_type = 18 };
                    // The fifth argument turns unit prefixes on: 0.0047 A becomes 4,7 mA with
                    // them, and 0,0047A without.
                    pruefungen_allg allg = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), new str_geraete_schrank(), true, artikel);
                    t = allg.get_toleranz(1);
                    mit = allg.FindePraefix(0.0047, "A");
                    ohne = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), new str_geraete_schrank(), false, artikel).FindePraefix(0.0047, "A");
                });
                Assert.Equal(Tuple.Create("Strom UA", 0.5, 1.5, 250), t);
                Assert.Equal("4,7 mA", mit);
                Assert.Equal("0,0047A", ohne);
            }
        }
    }

    /// <summary>A bench file of its own for one test (PRUEF_BENCH), from one of the repo's benches.</summary>
    public class Bench_Datei : IDisposable
    {
        /// <summary>
        /// Cube input value that the adapter test reads as code 000011100, type 28, on both the OT
        /// and UT sides.
        /// </summary>
        public const string ft_adapter = "29 28 27 13 12 11";
        /// <summary>
        /// Shared by every instance. Each Setze moves the write time one second further ahead, so
        /// every change gets a later timestamp than the one before, even within one real second.
        /// </summary>
        static int aenderungen;
        /// <summary>
        /// A fresh GUID name per instance, so File.Copy never meets an existing file and no two
        /// benches share one.
        /// </summary>
        readonly string pfad = Path.Combine(Path.GetTempPath(), "bench_" + Guid.NewGuid().ToString("N") + ".txt");

        public Bench_Datei(string vorlage = "bench.txt")
        {
            File.Copy(Path.Combine(Station.repo, "stubs", vorlage), pfad);
            // The variable is process-wide: the newest instance wins, and disposing any instance
            // clears it.
            Environment.SetEnvironmentVariable("PRUEF_BENCH", pfad);
        }

        public void Setze(string schluessel, string wert)
        {
            // Every line starting with the key followed by " =" is dropped and one new line is
            // appended. Duplicates collapse into one, a key missing from the template is added,
            // and a key with a longer name is left alone.
            string[] zeilen = File.ReadAllLines(pfad).Where(z => !z.StartsWith(schluessel + " =")).ToArray();
            File.WriteAllLines(pfad, zeilen.Concat(new[] { schluessel + " = " + wert }));
            File.SetLastWriteTimeUtc(pfad, DateTime.UtcNow.AddSeconds(++aenderungen));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PRUEF_BENCH", null);
            File.Delete(pfad);
        }
    }
}
