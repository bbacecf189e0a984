using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace Pruefsystem.Tests
{
    /// <summary>
    /// A station as the program builds it: a temporary home folder with a copy of the sample
    /// configuration, and the main form created on the UI thread.
    /// </summary>
    public class Station : IDisposable
    {
        public static readonly string repo = finde_repo();
        public readonly string home;
        public readonly string config_dir;
        public frm_pruefsystem frm;

        public Station()
        {
            home = Path.Combine(Path.GetTempPath(), "pruefsystem_test_" + Guid.NewGuid().ToString("N"));
            config_dir = Path.Combine(home, "Pruef_config_iolink") + Path.DirectorySeparatorChar;
            kopiere(Path.Combine(repo, "Pruef_config_iolink"), config_dir);
            Directory.CreateDirectory(config_dir + "Ergebnisse");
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
        }

        /// <summary>Starts the camera-runtime stand-in, as start.sh does.</summary>
        public static void starte_runtime()
        {
            Process.Start("bash", Path.Combine(repo, "stubs", "eyevision_runtime.sh")).WaitForExit();
            Thread.Sleep(200);
        }

        /// <summary>Shows the form as Application.Run does: its load handler runs (wired to Shown).</summary>
        public void starte(Dialoge dialoge)
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Ui.Run(() => frm.Show(), dialoge);
        }

        public string Datei(string name) { return config_dir + name; }

        public ListView Liste(string name) { return Ui.Feld<ListView>(frm, name); }

        public void Dispose()
        {
            Ui.Run(() =>
            {
                Thread cube = Ui.Feld<Thread>(frm, "Cubeworker");
                if (cube != null) cube.Abort();
                // The program's FormClosing ends the process; a test closes only its form.
                typeof(Form).GetEvent("FormClosing").RemoveEventHandler(frm,
                    Delegate.CreateDelegate(typeof(FormClosingEventHandler), frm, "frm_pruefsystem_FormClosing"));
                foreach (Timer t in new[] { Ui.Feld<Timer>(frm, "trm_input"), Ui.Feld<Timer>(frm, "trm_device") }) t.Stop();
                frm.Dispose();
            });
            try { Directory.Delete(home, true); } catch (IOException) { }
        }
    }
}
