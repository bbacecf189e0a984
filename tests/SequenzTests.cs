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

        [Fact]
        public void RTD_HFT_Einheit_besteht_auf_dem_Pruefstand()
        {
            Station.starte_runtime();
            using (Station st = new Station())
            {
                st.verbinde_geraete();
                bool ok = st.pruefe_einheit("1006000", "110000000000413718");
                foreach (string z in st.Ergebnisse()) ausgabe.WriteLine(z);
                Assert.True(ok);
            }
        }

        [Fact]
        public void RTD_FT_Einheit_wird_kalibriert_und_besteht()
        {
            Station.starte_runtime();
            using (Bench_Datei bench = new Bench_Datei())
            using (Station st = new Station())
            {
                bench.Setze("cube.eingaenge", Bench_Datei.ft_adapter);
                st.verbinde_geraete();
                bool ok = st.pruefe_einheit("1006001", "110000000000413719");
                foreach (string z in st.Ergebnisse()) ausgabe.WriteLine(z);
                Assert.True(ok);
            }
        }
    }
}
