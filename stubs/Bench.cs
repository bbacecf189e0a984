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
        //Zustand, den das Programm an den Geräten einstellt (für Tabellen und Bedingungen)
        public static double kalibrator_ohm;
        public static double kalibrator_volt;
        public static double kalibrator_strom;
        public static string kalibrator_art = "";
        public static bool kalibrator_ein;
        public static double[] netzteil_spannung = new double[2];
        public static bool[] netzteil_ein = new bool[2];
        public static readonly HashSet<string> kreuzpunkte = new HashSet<string>();
        public static readonly Dictionary<string, byte[]> modul = new Dictionary<string, byte[]>();

        // Zeilen der Bench-Datei in Dateireihenfolge: Schlüssel, Bedingungen, Wert
        static List<Tuple<string, string[], string>> werte = new List<Tuple<string, string[], string>>();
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

        /// <summary>
        /// Reloads when the file changed; throws when it is missing or unreadable. A bench read
        /// anew describes a module just inserted: what was written to the module is dropped.
        /// </summary>
        public static void laden()
        {
            lock (sperre)
            {
                string datei = pfad();
                if (!File.Exists(datei))
                    throw new ArgumentException("Bench-Datei nicht gefunden: " + datei);
                DateTime zeit = File.GetLastWriteTimeUtc(datei);
                if (datei == geladen_pfad && zeit == geladen_zeit) return;
                List<Tuple<string, string[], string>> neu = new List<Tuple<string, string[], string>>();
                foreach (string roh in File.ReadAllLines(datei))
                {
                    string zeile = roh.Trim();
                    if (zeile == "" || zeile.StartsWith("#")) continue;
                    int gleich = zeile.IndexOf(" = ");
                    if (gleich < 1)
                        throw new ArgumentException("Bench-Datei unlesbar: " + zeile);
                    string links = zeile.Substring(0, gleich).Trim().ToLowerInvariant();
                    string[] bedingungen = new string[0];
                    int klammer = links.IndexOf('[');
                    if (klammer > 0)
                    {
                        bedingungen = links.Substring(klammer + 1).TrimEnd(']').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(b => b.Trim()).ToArray();
                        links = links.Substring(0, klammer).Trim();
                    }
                    neu.Add(Tuple.Create(links, bedingungen, zeile.Substring(gleich + 3).Trim()));
                }
                werte = neu;
                lock (modul) modul.Clear();
                geladen_pfad = datei;
                geladen_zeit = zeit;
            }
        }

        /// <summary>The first line of that key whose conditions all hold, else null.</summary>
        static Tuple<string, string[], string> treffer(string schluessel)
        {
            laden();
            schluessel = schluessel.ToLowerInvariant();
            lock (sperre)
                return werte.FirstOrDefault(w => w.Item1 == schluessel && w.Item2.All(bedingung));
        }

        public static string text(string schluessel)
        {
            Tuple<string, string[], string> t = treffer(schluessel);
            return t == null ? null : t.Item3;
        }

        /// <summary>True when the value follows a setting now: a table, or a line with conditions.</summary>
        public static bool ist_bedingt(string schluessel)
        {
            Tuple<string, string[], string> t = treffer(schluessel);
            return t != null && (t.Item2.Length > 0 || t.Item3.StartsWith("@"));
        }

        /// <summary>
        /// A condition on what the program set: "spannung&lt;18" / "spannung&gt;30" (sum of the
        /// supply channels that are on), "4/21" (crosspoint y 4, x 21 closed), "!4/21" (open),
        /// "0x48.0=01" (the module's index 0x48/0 holds these bytes), "0x62.1" (the module holds
        /// a value there, written or from the bench), "kalibrator=strom" (its output kind).
        /// </summary>
        static bool bedingung(string b)
        {
            if (b.StartsWith("!")) return !bedingung(b.Substring(1));
            if (b.StartsWith("kalibrator=")) return b.Substring(11) == kalibrator_art;
            if (b.StartsWith("0x") && !b.Contains("="))
            {
                lock (modul)
                    if (modul.ContainsKey("iolink." + b)) return true;
                return werte.Any(w => w.Item1 == "iolink." + b && w.Item2.Length == 0);
            }
            if (b.StartsWith("spannung"))
            {
                double u = Enumerable.Range(0, 2).Where(k => netzteil_ein[k]).Sum(k => netzteil_spannung[k]);
                double grenze = double.Parse(b.Substring(9), CultureInfo.InvariantCulture);
                return b[8] == '<' ? u < grenze : u > grenze;
            }
            if (b.StartsWith("0x"))
            {
                string[] teile = b.Split('=');
                byte[] inhalt;
                lock (modul)
                    if (!modul.TryGetValue("iolink." + teile[0], out inhalt)) return false;
                return BitConverter.ToString(inhalt).Replace("-", "").ToLowerInvariant() == teile[1].Replace(" ", "");
            }
            lock (kreuzpunkte)
                return kreuzpunkte.Contains(b);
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
        /// over the instrument setting quelle (ohm, volt, strom: the calibrator output; spannung0,
        /// spannung1: the supply channels; ausgang: the module's process output value). Null if absent.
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
                case "ohm": return kalibrator_ein && kalibrator_art == "ohm" ? kalibrator_ohm : double.PositiveInfinity; //offener Eingang
                case "volt": return kalibrator_ein && kalibrator_art == "volt" ? kalibrator_volt : 0;
                case "strom": return kalibrator_ein && kalibrator_art == "strom" ? kalibrator_strom : 0;
                case "ausgang": //Prozessdaten-Ausgang des Moduls, 16 Bit mit Vorzeichen
                    byte[] aus;
                    lock (modul)
                        if (!modul.TryGetValue("prozessdaten.aus", out aus) || aus.Length < 2) return 0;
                    return (short)((aus[0] << 8) | aus[1]);
                case "spannung0": return netzteil_spannung[0];
                case "spannung1": return netzteil_spannung[1];
                default: throw new ArgumentException("Unbekannte Tabellenquelle: " + name);
            }
        }
    }
}
