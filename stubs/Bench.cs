// STAND-IN: not the real instrument libraries. Reads the bench file (stubs/bench.txt) that
// describes what only real hardware could produce: supply currents, cube inputs, the camera's
// verdict, the module's identification and its ADC/process values. The stand-ins keep what the
// program sets (voltages, calibrator output, ...) in the static fields below, so a bench table can
// follow an instrument setting.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DeviceLib
{
    public static class Bench
    {
        //Zustand, den das Programm an den Geräten einstellt (für Tabellen über eine Einstellung)
        public static double kalibrator_ohm;
        public static double kalibrator_volt;
        public static bool kalibrator_ein;
        public static double[] netzteil_spannung = new double[2];

        static Dictionary<string, string> werte = new Dictionary<string, string>();
        static DateTime geladen_zeit;
        static string geladen_pfad;
        static readonly object sperre = new object();

        /// <summary>
        /// PRUEF_BENCH names the file; otherwise stubs/bench.txt is searched upwards from the
        /// program folder (the repo layout puts it beside src/bin/...).
        /// </summary>
        public static string pfad()
        {
            string env = Environment.GetEnvironmentVariable("PRUEF_BENCH");
            if (!string.IsNullOrEmpty(env)) return env;
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null)
            {
                string kandidat = Path.Combine(dir.FullName, "stubs", "bench.txt");
                if (File.Exists(kandidat)) return kandidat;
                dir = dir.Parent;
            }
            return "bench.txt";
        }

        /// <summary>Reloads when the file changed; throws when it is missing or unreadable.</summary>
        public static void laden()
        {
            lock (sperre)
            {
                string datei = pfad();
                if (!File.Exists(datei))
                    throw new ArgumentException("Bench-Datei nicht gefunden: " + datei);
                DateTime zeit = File.GetLastWriteTimeUtc(datei);
                if (datei == geladen_pfad && zeit == geladen_zeit) return;
                Dictionary<string, string> neu = new Dictionary<string, string>();
                foreach (string roh in File.ReadAllLines(datei))
                {
                    string zeile = roh.Trim();
                    if (zeile == "" || zeile.StartsWith("#")) continue;
                    int gleich = zeile.IndexOf('=');
                    if (gleich < 1)
                        throw new ArgumentException("Bench-Datei unlesbar: " + zeile);
                    neu[zeile.Substring(0, gleich).Trim().ToLowerInvariant()] = zeile.Substring(gleich + 1).Trim();
                }
                werte = neu;
                geladen_pfad = datei;
                geladen_zeit = zeit;
            }
        }

        public static string text(string schluessel)
        {
            laden();
            string wert;
            lock (sperre)
                return werte.TryGetValue(schluessel.ToLowerInvariant(), out wert) ? wert : null;
        }

        public static double zahl(string schluessel)
        {
            string wert = text(schluessel);
            if (wert == null) throw new ArgumentException("Bench-Wert fehlt: " + schluessel);
            if (wert.StartsWith("@")) return tabelle(wert);
            return double.Parse(wert, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Bytes of a bench line: "text" as ASCII, hex bytes ("00 FA"), or a table
        /// "@quelle breite x:y x:y ..." giving y (signed, big-endian, breite bytes) interpolated
        /// over the instrument setting quelle (ohm, volt, spannung0, spannung1). Null if absent.
        /// </summary>
        public static byte[] bytes(string schluessel)
        {
            string wert = text(schluessel);
            if (wert == null) return null;
            if (wert.StartsWith("\"") && wert.EndsWith("\"") && wert.Length >= 2)
                return Encoding.ASCII.GetBytes(wert.Substring(1, wert.Length - 2));
            if (wert.StartsWith("@"))
            {
                int breite = Convert.ToInt32(wert.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                long y = (long)Math.Round(tabelle(wert));
                byte[] daten = new byte[breite];
                for (int i = breite - 1; i >= 0; i--)
                {
                    daten[i] = (byte)(y & 0xFF);
                    y >>= 8;
                }
                return daten;
            }
            return wert.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(h => Convert.ToByte(h, 16)).ToArray();
        }

        static double tabelle(string wert)
        {
            string[] teile = wert.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            double x = quelle(teile[0]);
            int start = teile.Length > 1 && !teile[1].Contains(":") ? 2 : 1;
            List<Tuple<double, double>> punkte = teile.Skip(start).Select(p => p.Split(':'))
                .Select(p => Tuple.Create(double.Parse(p[0], CultureInfo.InvariantCulture), double.Parse(p[1], CultureInfo.InvariantCulture)))
                .OrderBy(p => p.Item1).ToList();
            if (x <= punkte[0].Item1) return punkte[0].Item2;
            for (int i = 1; i < punkte.Count; i++)
            {
                if (x <= punkte[i].Item1)
                {
                    Tuple<double, double> a = punkte[i - 1], b = punkte[i];
                    return a.Item2 + (b.Item2 - a.Item2) * (x - a.Item1) / (b.Item1 - a.Item1);
                }
            }
            return punkte[punkte.Count - 1].Item2;
        }

        static double quelle(string name)
        {
            switch (name)
            {
                case "ohm": return kalibrator_ein ? kalibrator_ohm : double.PositiveInfinity; //offener Eingang
                case "volt": return kalibrator_ein ? kalibrator_volt : 0;
                case "spannung0": return netzteil_spannung[0];
                case "spannung1": return netzteil_spannung[1];
                default: throw new ArgumentException("Unbekannte Tabellenquelle: " + name);
            }
        }
    }
}
