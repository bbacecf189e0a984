using System;
using System.IO;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace Pruefsystem.Tests
{
    public class SequenzTests
    {
        readonly ITestOutputHelper ausgabe;
        public SequenzTests(ITestOutputHelper ausgabe) { this.ausgabe = ausgabe; }

        /// <summary>One unit of an article on the given bench, in the HFT or the FT adapter.</summary>
        bool einheit(string bench_vorlage, bool ft_adapter, string artikel, string serial)
        {
            Station.starte_runtime();
            using (Bench_Datei bench = new Bench_Datei(bench_vorlage))
            using (Station st = new Station())
            {
                if (ft_adapter) bench.Setze("cube.eingaenge", Bench_Datei.ft_adapter);
                st.verbinde_geraete();
                bool ok = st.pruefe_einheit(artikel, serial);
                foreach (string z in st.Ergebnisse()) ausgabe.WriteLine(z);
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
            Station.starte_runtime();
            using (Bench_Datei bench = new Bench_Datei())
            using (Station st = new Station())
            {
                bench.Setze("netzteil.strom.0", "0.15");
                st.verbinde_geraete();
                bool ok = st.pruefe_einheit("1006000", "110000000000413722");
                Assert.False(ok);
                Assert.Equal(1, Ui.Feld<int>(st.frm, "schlecht"));
                Assert.Equal(0, Ui.Feld<int>(st.frm, "gut"));
                Assert.Equal("ROT Stromaufnahme [A] | 20 mA | 80 mA | 150 mA", st.Ergebnisse().Single());
            }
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
    }
}
