using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Pruefsystem.Tests
{
    /// <summary>
    /// A station as the program builds it: the configuration folder in the test host's home
    /// (test.runsettings; the program derives it from the profile folder) holding a fresh copy of
    /// the sample configuration, and the main form created on the UI thread.
    /// </summary>
    public class Station : IDisposable
    {
        public static readonly string repo = finde_repo();
        public readonly string config_dir;
        public frm_pruefsystem frm;

        /// <param name="leer">an empty configuration folder, as at the very first start</param>
        public Station(bool leer = false)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            if (!home.Contains("pruefsystem_test")) throw new InvalidOperationException("HOME is " + home + ": run the tests with tests/test.runsettings");
            config_dir = Path.Combine(home, "Pruef_config_iolink") + Path.DirectorySeparatorChar;
            if (Directory.Exists(config_dir)) Directory.Delete(config_dir, true);
            Directory.CreateDirectory(config_dir + "Ergebnisse");
            if (!leer)
            {
                kopiere(Path.Combine(repo, "Pruef_config_iolink"), config_dir);
                // As start.sh: the output paths become absolute.
                File.WriteAllText(config_dir + "ausgabe.shsw", File.ReadAllText(config_dir + "ausgabe.shsw").Replace("Pruef_config_iolink/", config_dir));
            }
            erzeuge_form();
        }

        void erzeuge_form()
        {
            Ui.Run(() =>
            {
                frm = new frm_pruefsystem();
                frm.config_dir = config_dir;
                Ui.Aufruf(frm, "init_debug_log_id");
                IntPtr h = frm.Handle;
                foreach (string liste in new[] { "lst_debug", "lst_gruppe", "lst_pruefung" })
                    h = Ui.Feld<Control>(frm, liste).Handle;
            });
        }

        static string finde_repo()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "Pruef_config_iolink"))) dir = dir.Parent;
            return dir.FullName;
        }

        static void kopiere(string von, string nach)
        {
            Directory.CreateDirectory(nach);
            foreach (string datei in Directory.GetFiles(von))
                File.Copy(datei, Path.Combine(nach, Path.GetFileName(datei)));
            foreach (string ordner in Directory.GetDirectories(von))
                kopiere(ordner, Path.Combine(nach, Path.GetFileName(ordner)));
        }

        static bool runtime_gestartet;

        /// <summary>
        /// Starts the camera-runtime stand-in once, as start.sh does. init_geraete_klassen reads
        /// the name of every process, so the script's own short-lived processes must be gone
        /// before a station connects.
        /// </summary>
        public static void starte_runtime()
        {
            if (runtime_gestartet) return;
            Process.Start("bash", Path.Combine(repo, "stubs", "eyevision_runtime.sh")).WaitForExit();
            Thread.Sleep(1000);
            runtime_gestartet = true;
        }

        /// <summary>Shows the form as Application.Run does: its load handler runs (wired to Shown).</summary>
        public void starte(Dialoge dialoge)
        {
            Ui.Run(() => frm.Show(), dialoge);
        }

        /// <summary>Cabinet and instruments as frm_pruefsystem_Load sets them up.</summary>
        public void verbinde_geraete()
        {
            Ui.Run(() =>
            {
                frm.hwd_schrank_info = new str_schrank { adapter_bin_OT = "000000000", adapter_bin_UT = "000000000" };
                Ui.Setze(frm, "hwd_schrank_geraete", new str_geraete_schrank());
                Ui.Aufruf(frm, "fuelle_geraete_name");
                Ui.Aufruf(frm, "fuelle_geraete_addressen");
                Ui.Aufruf(frm, "init_geraete_klassen");
                Ui.Aufruf(frm, "verbinde_device");
                Ui.Aufruf(frm, "lade_config_algemein");
                Ui.Aufruf(frm, "get_ausgabe_art");
                // As the cube thread and the device timer do while an order is taken.
                Ui.Aufruf(frm, "check_cube_adapter_UT_OT");
                Ui.Aufruf(frm, "trm_device_Tick", null, EventArgs.Empty);
            }, Dialoge.Abbrechen());
        }

        /// <summary>
        /// Tests one unit of an article as pruefung_neu does: order and serial taken over as the
        /// dialogs do, only_pruefung on a worker thread while the UI thread pumps.
        /// </summary>
        public bool pruefe_einheit(string artikel, string serial, Dialoge dialoge = null)
        {
            string fehler = null;
            Ui.Run(() =>
            {
                fehler = new frm_erfassung(frm, frm.hwd_schrank_info.adapter_typ_OT, frm.hwd_schrank_info.adapter_typ_UT).uebernehmen(artikel, "A4711", "1");
                if (fehler != null) return;
                frm.lbl_serial.Text = serial;
                frm.modul_ME_Serial = serial;
                frm.modul_Serial = "00" + serial.Substring(serial.Length - 14);
                Thread worker = new Thread(() => Ui.Aufruf(frm, "only_pruefung"));
                worker.Start();
                while (worker.IsAlive)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }, dialoge ?? Dialoge.Abbrechen());
            Assert.Null(fehler);
            return frm.geprüft_ok;
        }

        public string[] Ergebnisse()
        {
            string[] zeilen = null;
            Ui.Run(() => zeilen = Liste("lst_pruefung").Items.Cast<ListViewItem>()
                .Select(i => (i.BackColor == System.Drawing.Color.Red ? "ROT " : "") + i.Text + " | " + i.SubItems[1].Text + " | " + i.SubItems[2].Text + " | " + i.SubItems[3].Text).ToArray());
            return zeilen;
        }

        public string Datei(string name) { return config_dir + name; }

        /// <summary>Sets a value line of config.shsw and renews its hash line with the program's own hash.</summary>
        public void setze_config(string name, string wert)
        {
            string[] zeilen = File.ReadAllLines(Datei("config.shsw"));
            for (int i = 2; i < zeilen.Length; i++)
                if (zeilen[i].StartsWith(name + ";")) zeilen[i] = name + ";" + wert + ";";
            zeilen[1] = "";
            zeilen[1] = frm.make_hash_byt(frm.string_arr_tobyte_arr(zeilen));
            File.WriteAllLines(Datei("config.shsw"), zeilen);
        }

        public ListView Liste(string name) { return Ui.Feld<ListView>(frm, name); }

        /// <summary>Closes the program's window and starts it anew on the same configuration.</summary>
        public void neustart(Dialoge dialoge)
        {
            schliesse_form();
            erzeuge_form();
            starte(dialoge);
        }

        public void Dispose()
        {
            schliesse_form();
            try { Directory.Delete(config_dir, true); } catch (IOException) { }
        }

        /// <summary>The program's FormClosing ends the process; a test closes only its form.</summary>
        public void ohne_programmende()
        {
            typeof(Form).GetEvent("FormClosing").RemoveEventHandler(frm,
                Delegate.CreateDelegate(typeof(FormClosingEventHandler), frm, "frm_pruefsystem_FormClosing"));
        }

        void schliesse_form()
        {
            Ui.Run(() =>
            {
                Thread cube = Ui.Feld<Thread>(frm, "Cubeworker");
                if (cube != null) cube.Abort();
                ohne_programmende();
                foreach (Timer t in new[] { Ui.Feld<Timer>(frm, "trm_input"), Ui.Feld<Timer>(frm, "trm_device") }) t.Stop();
                frm.Dispose();
            });
        }
    }
}
