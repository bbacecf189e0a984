/*
 * Runs whole units through a simulated bench and checks how each one ends. The helper einheit
 * fixes the order of a run: start the runtime, copy a bench template into a file of the test's
 * own, optionally write the FT adapter coding, apply the test's own bench or config changes,
 * connect the instruments, test one article and serial, print the result lines, then run the
 * test's own checks. One test builds pruefungen_allg directly to exercise module-data writes and
 * string comparison. Another checks the two-point calibration arithmetic without a station.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Pruefsystem.Tests
{
    public class SequenzTests
    {
        /// <summary>
        /// Each unit's result lines are written here, so a failed run still shows the whole result
        /// list in the test output.
        /// </summary>
        readonly ITestOutputHelper ausgabe;
        public SequenzTests(ITestOutputHelper ausgabe) { this.ausgabe = ausgabe; }

        /// <summary>One unit of an article on the given bench, in the HFT or the FT adapter.</summary>
        bool einheit(string bench_vorlage, bool ft_adapter, string artikel, string serial, Action<Bench_Datei, Station> vorher = null, Action<Station> nachher = null)
        {
            // Returns at once after its first call in the process, so every test can call it.
            Station.starte_runtime();
            // Bench_Datei sets PRUEF_BENCH before the station exists. Disposal runs in reverse
            // order: the form closes first, then the bench file is deleted and the variable is
            // cleared.
            using (Bench_Datei bench = new Bench_Datei(bench_vorlage))
            using (Station st = new Station())
            {
                // Written before verbinde_geraete, whose check_cube_adapter_UT_OT reads the cube
                // inputs and fixes the adapter types that pruefe_einheit passes to the order
                // entry.
                if (ft_adapter) bench.Setze("cube.eingaenge", Bench_Datei.ft_adapter);
                // Runs after the form is built but before connecting, so bench values and
                // config.shsw changes are in place when the devices and lade_config_algemein read
                // them.
                if (vorher != null) vorher(bench, st);
                st.verbinde_geraete();
                bool ok = st.pruefe_einheit(artikel, serial);
                // Printed before nachher, so the lines are in the output even when one of its
                // assertions fails.
                foreach (string z in st.Ergebnisse()) ausgabe.WriteLine(z);
                if (nachher != null) nachher(st);
                return ok;
            }
        }

        [Fact]
        public void RTD_HFT_Einheit_besteht_auf_dem_Pruefstand()
        {
            Assert.True(einheit("bench.txt", false, "1006000", "110000000000413718"));
        }

        [Fact]
        public void Strom_ausserhalb_der_Toleranz_macht_die_Einheit_rot_und_schlecht()
        {
            // The supply current becomes 0.15 A, which shows as 150 mA against the 20–80 mA
            // tolerance. Single() also proves that no other check line was listed after the failed
            // one.
            Assert.False(einheit("bench.txt", false, "1006000", "110000000000413722",
                (bench, st) => bench.Setze("netzteil.strom.0", "0.15"),
                st =>
                {
                    // The good and bad counters are fields of the form, read by name.
                    Assert.Equal(1, Ui.Feld<int>(st.frm, "schlecht"));
                    Assert.Equal(0, Ui.Feld<int>(st.frm, "gut"));
                    Assert.Equal("ROT Stromaufnahme [A] | 20 mA | 80 mA | 150 mA", st.Ergebnisse().Single());
                }));
        }

        [Fact]
        public void RTD_FT_Einheit_wird_kalibriert_und_besteht()
        {
            Assert.True(einheit("bench.txt", true, "1006001", "110000000000413719"));
        }

        [Fact]
        public void TH_HFT_Einheit_besteht_auf_dem_Pruefstand()
        {
            Assert.True(einheit("bench_th.txt", false, "1007000", "110000000000413720"));
        }

        [Fact]
        public void TH_FT_Einheit_wird_kalibriert_und_besteht()
        {
            Assert.True(einheit("bench_th.txt", true, "1007001", "110000000000413721"));
        }

        [Fact]
        public void Standard_HFT_Eingang_wird_abgeglichen_und_besteht()
        {
            Assert.True(einheit("bench_ain.txt", false, "1001000", "110000000000413730"));
        }

        [Fact]
        public void Standard_HFT_Ausgang_wird_abgeglichen_und_besteht()
        {
            Assert.True(einheit("bench_aout.txt", false, "1001001", "110000000000413731"));
        }

        [Fact]
        public void Standard_FT_Eingang_ungeeicht_laeuft_durch_den_Re_Abgleich()
        {
            // setze_config rewrites the hash line too, so lade_config_algemein still accepts the
            // changed config.shsw.
            Assert.True(einheit("bench_ain.txt", true, "1003000", "110000000000413732",
                (bench, st) => st.setze_config("RE_Abgleich", "true"),
                st =>
                {
                    string[] zeilen = st.Ergebnisse();
                    Assert.Contains(zeilen, z => z.StartsWith("ROT Kontrolle nach Prägung Abweichung"));
                    Assert.Contains(zeilen, z => z.StartsWith("Re-Abgleich erforderlich"));
                    Assert.Contains(zeilen, z => z.StartsWith("Abgleich AIn Spannung Gain"));
                    Assert.Contains(zeilen, z => z == "Re-Abgleich abgeschlossen. | 1 | 1 | 1");
                    Assert.Equal(7, st.frm.artikelgewaehlt.modul_type);
                    Assert.Equal(new byte[] { 0x05 }, st.frm.artikelgewaehlt.modul_DeviceType);
                    Assert.False(st.frm.re_abgleich);
                }));
        }

        [Fact]
        public void Standard_FT_Ausgang_geeicht_besteht_ohne_Re_Abgleich()
        {
            // 80 00 is the byte pair that abgleich_bytes yields for a gain of 1.0, as the last
            // test shows.
            Assert.True(einheit("bench_aout.txt", true, "1002000", "110000000000413733",
                (bench, st) => { bench.Setze("iolink.0x62.3", "80 00"); bench.Setze("iolink.0x62.4", "80 00"); }));
        }

        [Fact]
        public void Single_Wire_HFT_Eingang_besteht()
        {
            Assert.True(einheit("bench_ain.txt", false, "1004000", "110000000000413734"));
        }

        [Fact]
        public void Single_Wire_FT_Eingang_Abgleich_erzwungen()
        {
            Assert.True(einheit("bench_ain.txt", true, "1005001", "110000000000413735",
                (bench, st) =>
                {
                    bench.Setze("iolink.0x62.1", "80 00");
                    bench.Setze("iolink.0x62.2", "80 00");
                    st.setze_config("RE_Abgleich", "true");
                    // Both the config line and the form's own flag are set before connecting.
                    st.frm.re_abgleich = true;
                },
                st =>
                {
                    string[] zeilen = st.Ergebnisse();
                    // Unlike the re-calibration test above, this line is matched with the
                    // only_pruefung() prefix and a tab in its first column.
                    Assert.Contains(zeilen, z => z.StartsWith("only_pruefung() \t Re-Abgleich abgeschlossen. | 1 | 1 | 1"));
                    // The re-calibration runs as the HFT single-wire input type.
                    Assert.Contains(Ui.Feld<System.Windows.Forms.ListBox>(st.frm, "lst_debug").Items.Cast<object>(), z => z.ToString().EndsWith("Stelle Modultype um: 16"));
                    Assert.Equal(14, st.frm.artikelgewaehlt.modul_type);
                    Assert.Equal(new byte[] { 0x16 }, st.frm.artikelgewaehlt.modul_DeviceType);
                }));
        }

        [Fact]
        public void Moduldaten_Schreibfehler_stoppt_und_Kennungsvergleich()
        {
            // Built without einheit because pruefungen_allg is created and called directly, inside
            // Ui.Run like every other access to the form.
            Station.starte_runtime();
            using (Bench_Datei bench = new Bench_Datei())
            using (Station st = new Station())
            {
                st.verbinde_geraete();
                st.frm.fix_lenght_modulinfos = true;
                bool tag = true;
                Exception fehler = null;
                Ui.Run(() =>
                {
                    pruefungen_allg allg = new pruefungen_allg(st.frm, st.Liste("lst_gruppe"), st.Liste("lst_pruefung"), Ui.Feld<str_geraete_schrank>(st.frm, "hwd_schrank_geraete"), true,
                        new Editoren.artikel.str_artikel { modul_type = 18, modul_VendorName = "Valdalio", modul_SpecificTag = "TAG" });
                    // The bench's module reports no length for 0x80 and 0x18, so neither write can be done.
                    fehler = Record.Exception(() => allg.schreibe_moduldaten_allg());
                    tag = allg.write_moduldata_SpecificTag();
                    // vergleiche_string is false when the lengths differ in either direction. It
                    // is true for AXC against ABC, so strings of equal length that differ in one
                    // character still pass.
                    Assert.False(allg.vergleiche_string("ABC", "AB"));
                    Assert.False(allg.vergleiche_string("AB", "ABC"));
                    Assert.True(allg.vergleiche_string("AXC", "ABC"));
                }, Dialoge.Abbrechen());
                Assert.NotNull(fehler);
                Assert.False(tag);
                // No line ending in ok shows that neither module-data write was reported as
                // passing.
                Assert.DoesNotContain(st.Ergebnisse(), z => z.Contains("| ok"));
                Assert.Contains(st.Ergebnisse(), z => z.StartsWith("ROT Schreibe modul_SpecificTag 0x18"));
            }
        }

        [Fact]
        public void Abgleich_aus_zwei_Messpunkten()
        {
            // Targets 1 and 9 read as 1.01 and 9.09. The asserted gain equals (9-1)/(9.09-1.01) =
            // 1/1.01, and the asserted offset equals 1 - gain*1.01 = 0.
            Tuple<double, double> abgleich = Pruefablauf_std_in_out.berechne_abgleich(1, 9, 1.01, 9.09);
            Assert.Equal(1 / 1.01, abgleich.Item1, 9);
            Assert.Equal(0, abgleich.Item2, 9);
            // The asserted bytes match 16-bit values: 0x8000 = 32768 for gain 1.0, and 0xFFF3 =
            // -13 in two's complement for offset -0.013 scaled by 1000.
            Tuple<byte[], byte[]> bytes = Pruefablauf_std_in_out.abgleich_bytes(Tuple.Create(1.0, -0.013));
            Assert.Equal(new byte[] { 0x80, 0x00 }, bytes.Item1);
            Assert.Equal(new byte[] { 0xFF, 0xF3 }, bytes.Item2);
            // An equal shift of 0.1 gives gain (16-4)/(16.1-4.1) = 1 and offset 4 - 4.1 = -0.1.
            abgleich = Pruefablauf_std_in_out.berechne_abgleich(4, 16, 4.1, 16.1);
            Assert.Equal(1, abgleich.Item1, 9);
            Assert.Equal(-0.1, abgleich.Item2, 9);
        }
    }
}
