// STAND-IN: not the real DeviceLib. Plain in-process stand-ins for the cabinet's instruments
// (power supply, switching matrix, multimeter, calibrator, IO-Link master and module), with only
// the members the program calls. They keep what the program sets; what only hardware can
// produce comes from the bench file (Bench.cs). Not connected, they throw ArgumentException, as
// the program's device check expects of an absent instrument.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DeviceLib
{
    /// <summary>Common connect state of the stand-ins.</summary>
    public abstract class Geraet
    {
        protected readonly string adresse;
        protected bool verbunden;

        protected Geraet(string adresse) { this.adresse = adresse; }

        public virtual void Connect()
        {
            Bench.laden();
            verbunden = true;
        }

        public virtual void Disconnect() { verbunden = false; }

        protected void pruefe_verbindung()
        {
            if (!verbunden) throw new ArgumentException(GetType().Name + " (" + adresse + "): keine Verbindung");
        }
    }

    /// <summary>Switching matrix: remembers its closed crosspoints ("y/x", in Bench.kreuzpunkte).</summary>
    public class LXI_Matrix : Geraet
    {

        public LXI_Matrix(string ip, int port) : base(ip + ":" + port) { }

        public void Reset()
        {
            pruefe_verbindung();
            lock (Bench.kreuzpunkte) Bench.kreuzpunkte.Clear();
        }

        public void Identifikation(ref string antwort)
        {
            pruefe_verbindung();
            antwort = "LXI Matrix Stand-in " + adresse;
        }

        public void Set_Corsspoint(int y, int x, bool schliessen)
        {
            pruefe_verbindung();
            lock (Bench.kreuzpunkte)
            {
                if (schliessen) Bench.kreuzpunkte.Add(y + "/" + x);
                else Bench.kreuzpunkte.Remove(y + "/" + x);
            }
        }
    }

    /// <summary>Dual power supply; the measured current comes from the bench (netzteil.strom.N).</summary>
    public class cls_Netzteil : Geraet
    {
        readonly double[] strom_grenze = new double[2];

        cls_Netzteil(string adresse) : base(adresse) { }

        public static cls_Netzteil Create(string[] parameter)
        {
            if (parameter[0] != "ttipl303") throw new ArgumentException("Unbekanntes Netzteil: " + parameter[0]);
            return new cls_Netzteil(string.Join(":", parameter.Skip(1)));
        }

        public bool isAktiv()
        {
            pruefe_verbindung();
            return true;
        }

        public void Reset()
        {
            pruefe_verbindung();
            for (int k = 0; k < 2; k++)
            {
                Bench.netzteil_ein[k] = false;
                strom_grenze[k] = 0;
                Bench.netzteil_spannung[k] = 0;
            }
        }

        public void setSpannung(double spannung, int kanal)
        {
            pruefe_verbindung();
            Bench.netzteil_spannung[kanal] = spannung;
        }

        public void setStrom(double strom, int kanal)
        {
            pruefe_verbindung();
            strom_grenze[kanal] = strom;
        }

        public void PowerOn(int kanal) { pruefe_verbindung(); Bench.netzteil_ein[kanal] = true; }

        public void PowerOff(int kanal) { pruefe_verbindung(); Bench.netzteil_ein[kanal] = false; }

        /// <summary>0 with the output off; else the bench current, limited by the set current.</summary>
        public double getStromGemessen(int kanal)
        {
            pruefe_verbindung();
            if (!Bench.netzteil_ein[kanal]) return 0;
            return Math.Min(Bench.zahl("netzteil.strom." + kanal), strom_grenze[kanal]);
        }
    }

    /// <summary>Multimeter: its readings come from the bench (multimeter.spannung in V, multimeter.strom in A).</summary>
    public class cls_Multimeter : Geraet
    {
        cls_Multimeter(string adresse) : base(adresse) { }

        public double getSpannung() { pruefe_verbindung(); return Bench.zahl("multimeter.spannung"); }

        public double getStrom() { pruefe_verbindung(); return Bench.zahl("multimeter.strom"); }

        public static cls_Multimeter Create(string[] parameter)
        {
            if (parameter[0] != "keithley2000") throw new ArgumentException("Unbekanntes Multimeter: " + parameter[0]);
            return new cls_Multimeter(string.Join(",", parameter.Skip(1)));
        }

        public void Reset() { pruefe_verbindung(); }
    }

    /// <summary>Calibrator: its resistance or voltage output feeds the bench tables.</summary>
    public class cls_kalibrator : Geraet
    {
        cls_kalibrator(string adresse) : base(adresse) { }

        public static cls_kalibrator Create(string[] parameter)
        {
            if (parameter[0] != "martel3001") throw new ArgumentException("Unbekannter Kalibrator: " + parameter[0]);
            return new cls_kalibrator(string.Join(",", parameter.Skip(1)));
        }

        public string GetVersion() { return "Kalibrator Stand-in " + adresse; }

        public void Reset()
        {
            pruefe_verbindung();
            Bench.kalibrator_ein = false;
            Bench.kalibrator_art = "";
        }

        public void setOhmAusgang(double ohm) { pruefe_verbindung(); Bench.kalibrator_ohm = ohm; Bench.kalibrator_art = "ohm"; }

        public void setSpannungAusgang(double volt) { pruefe_verbindung(); Bench.kalibrator_volt = volt; Bench.kalibrator_art = "volt"; }

        /// <summary>Current output in mA.</summary>
        public void setStromAusgang(double milliampere) { pruefe_verbindung(); Bench.kalibrator_strom = milliampere; Bench.kalibrator_art = "strom"; }

        public void setOutputEnable() { pruefe_verbindung(); Bench.kalibrator_ein = true; }

        public void setOutputDisable() { pruefe_verbindung(); Bench.kalibrator_ein = false; }
    }

    /// <summary>
    /// IO-Link master with one module (its parameter memory is Bench.modul). A read returns, in
    /// this order: a bench table or conditional line (a value following an instrument setting),
    /// what the program wrote, the bench's initial content (iolink.0xII.S). The identification
    /// written in factory mode to 0x80-0x86 is read back at 0x10-0x16. An index with none of them
    /// answers with an error, as a module does.
    /// </summary>
    public class cls_IOLink : Geraet
    {
        public cls_IOLink() : base("USB") { }

        static string schluessel(int index, int subindex)
        {
            return "iolink.0x" + index.ToString("x2") + "." + subindex;
        }

        public bool isAktiv() { return verbunden; }

        public void waitReady(uint timeout_ms) { pruefe_verbindung(); }

        public void ReadDeviceData(int index, int subindex, ref byte[] daten)
        {
            pruefe_verbindung();
            string key = schluessel(index, subindex);
            string key_geschrieben = index >= 0x10 && index <= 0x16 ? schluessel(index + 0x70, subindex) : key;
            byte[] wert;
            bool geschrieben;
            lock (Bench.modul) geschrieben = Bench.modul.TryGetValue(key_geschrieben, out wert);
            if (Bench.ist_bedingt(key) || !geschrieben) wert = Bench.bytes(key);
            if (wert == null) throw new ArgumentException("IO-Link: Index 0x" + index.ToString("X2") + "/" + subindex + " nicht vorhanden");
            daten = (byte[])wert.Clone();
        }

        public void WriteDeviceData(int index, int subindex, byte[] daten)
        {
            pruefe_verbindung();
            lock (Bench.modul)
            {
                Bench.modul[schluessel(index, subindex)] = (byte[])daten.Clone();
                // Factory reset command: the parameters return to their defaults.
                if (index == 0x02 && daten.Length > 0 && daten[0] == 0x82)
                    foreach (string key in Bench.modul.Keys.Where(k => k.StartsWith("iolink.0x4") || k.StartsWith("iolink.0x5")).ToList())
                        Bench.modul.Remove(key);
            }
        }

        /// <summary>Process input data from the bench (prozessdaten); output data is kept.</summary>
        public void ProcessData(byte[] ausgang, ref byte[] eingang)
        {
            pruefe_verbindung();
            if (ausgang != null) lock (Bench.modul) Bench.modul["prozessdaten.aus"] = (byte[])ausgang.Clone();
            eingang = Bench.bytes("prozessdaten") ?? new byte[0];
        }
    }

    /// <summary>
    /// The module's factory mode: opened by writing the unlock code to index 0x60, closed by
    /// writing zeros there; "unlocked" is read back from the module.
    /// </summary>
    public class cls_ValdalioIOLinkDevice
    {
        static readonly byte[] entriegeln = { 0x46, 0x41, 0x43, 0x54 };

        public void Init(cls_IOLink master)
        {
            byte[] daten = new byte[0];
            master.ReadDeviceData(0x10, 0, ref daten);
        }

        public bool istEntriegelt(cls_IOLink master)
        {
            string daten = "";
            return istEntriegelt(master, ref daten);
        }

        public bool istEntriegelt(cls_IOLink master, ref string antwort)
        {
            if (!master.isAktiv()) throw new ArgumentException("IO-Link: keine Verbindung");
            byte[] daten = new byte[0];
            try { master.ReadDeviceData(0x60, 0, ref daten); }
            catch (ArgumentException) { daten = new byte[0]; }
            antwort = BitConverter.ToString(daten);
            return daten.Any(b => b != 0);
        }

        public void setFactoryMode(cls_IOLink master, Form hauptfenster)
        {
            master.WriteDeviceData(0x60, 0, entriegeln);
        }
    }
}
