// REPLACEMENT: not the real BIB_Schichtfuehrer library. A small working shift-leader library with
// only the members the program calls: a log file with a keyed hash that reveals an edit and a
// backup copy, a user file of shift leaders (user.txt: name;password), and per-order records of
// the tested serials (retry counts) and the order's error count against the limits, with the
// shift leader's release. All files live in the log folder; the backup folder holds the copies.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace BIB_Schichtfuehrer
{
    public class schichtfuehrer
    {
        const string log_name = "schichtfuehrer_log.txt";
        const string user_name_datei = "user.txt";

        readonly string log_pfad;
        readonly string sicherung_pfad;
        readonly string passwort;
        readonly string version;
        readonly string auftrag;
        readonly int serial_retry;
        readonly int max_err_auft;

        public Dictionary<string, string> user = new Dictionary<string, string>();

        public schichtfuehrer(string log_pfad, string sicherung_pfad, string passwort, string version, string auftrag, int menge, int serial_retry, int max_err_auft)
        {
            this.log_pfad = log_pfad;
            this.sicherung_pfad = sicherung_pfad;
            this.passwort = passwort;
            this.version = version;
            this.auftrag = auftrag;
            this.serial_retry = serial_retry;
            this.max_err_auft = max_err_auft;
        }

        string log_datei { get { return Path.Combine(log_pfad, log_name); } }
        string auftrag_datei { get { return Path.Combine(log_pfad, "auftrag_" + string.Concat(auftrag.Split(Path.GetInvalidFileNameChars())) + ".txt"); } }

        /// <summary>Keyed hash (HMAC-SHA256 with the shift-leader password) of a file's text.</summary>
        string hash(string text)
        {
            using (HMACSHA256 h = new HMACSHA256(Encoding.UTF8.GetBytes(passwort ?? "")))
                return BitConverter.ToString(h.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }

        void schreibe_mit_hash(string datei, string[] zeilen)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(datei));
            File.WriteAllLines(datei, zeilen);
            File.WriteAllText(datei + ".hash", hash(File.ReadAllText(datei)));
        }

        /// <summary>0: unchanged, 1: data changed (or its hash missing), 2: data deleted.</summary>
        int pruefe_datei(string datei)
        {
            bool daten = File.Exists(datei), hash_da = File.Exists(datei + ".hash");
            if (!daten) return hash_da ? 2 : 0;
            if (!hash_da) return 1;
            return File.ReadAllText(datei + ".hash").Trim() == hash(File.ReadAllText(datei)) ? 0 : 1;
        }

        public bool load_user()
        {
            try
            {
                user = File.ReadAllLines(Path.Combine(log_pfad, user_name_datei))
                    .Select(z => z.Split(';')).Where(s => s.Length >= 2 && s[0].Trim() != "")
                    .ToDictionary(s => s[0].Trim(), s => s[1]);
                return user.Count > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool check_log_manipulation()
        {
            return pruefe_datei(log_datei) != 0;
        }

        public void log_sicherung_wiederherstellen()
        {
            string sicherung = Path.Combine(sicherung_pfad, log_name);
            File.Copy(sicherung, log_datei, true);
            File.Copy(sicherung + ".hash", log_datei + ".hash", true);
        }

        /// <summary>Appends a line, renews the hash and copies log and hash to the backup folder.</summary>
        public void add_log(string text, string benutzer, bool ok)
        {
            List<string> zeilen = File.Exists(log_datei) ? File.ReadAllLines(log_datei).ToList() : new List<string>();
            zeilen.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ";" + version + ";" + auftrag + ";" + benutzer + ";" + (ok ? "OK" : "FEHLER") + ";" + text.Replace("\n", " "));
            schreibe_mit_hash(log_datei, zeilen.ToArray());
            Directory.CreateDirectory(sicherung_pfad);
            File.Copy(log_datei, Path.Combine(sicherung_pfad, log_name), true);
            File.Copy(log_datei + ".hash", Path.Combine(sicherung_pfad, log_name + ".hash"), true);
        }

        public string[] lese_log()
        {
            return File.Exists(log_datei) ? File.ReadAllLines(log_datei) : new string[0];
        }

        // The order record: "serial;count" lines, "#fehler;N" and "#freigabe;N;user" (errors at release).
        Dictionary<string, int> serials = new Dictionary<string, int>();
        int fehler;
        int fehler_bei_freigabe = -1;

        /// <summary>
        /// Loads the order record. geaendert: edited since written; text "Datei geloescht" when the
        /// record was deleted, "Fehler" when it cannot be read, else "OK". hash_manip: its hash
        /// file is not a hash.
        /// </summary>
        public void lade_artikel_datei(ref bool geaendert, ref bool hash_manip, ref string text)
        {
            try
            {
                int status = pruefe_datei(auftrag_datei);
                hash_manip = File.Exists(auftrag_datei + ".hash") && File.ReadAllText(auftrag_datei + ".hash").Trim().Length != 64;
                geaendert = status == 1;
                if (status == 2)
                {
                    text = "Datei geloescht";
                    return;
                }
                serials.Clear();
                fehler = 0;
                fehler_bei_freigabe = -1;
                if (File.Exists(auftrag_datei))
                    foreach (string[] s in File.ReadAllLines(auftrag_datei).Select(z => z.Split(';')))
                    {
                        if (s[0] == "#fehler") fehler = int.Parse(s[1]);
                        else if (s[0] == "#freigabe") fehler_bei_freigabe = int.Parse(s[1]);
                        else if (s[0] != "") serials[s[0]] = int.Parse(s[1]);
                    }
                text = "OK";
            }
            catch (Exception)
            {
                text = "Fehler";
            }
        }

        void speichere_auftrag()
        {
            List<string> zeilen = serials.Select(s => s.Key + ";" + s.Value).ToList();
            zeilen.Add("#fehler;" + fehler);
            if (fehler_bei_freigabe >= 0) zeilen.Add("#freigabe;" + fehler_bei_freigabe);
            schreibe_mit_hash(auftrag_datei, zeilen.ToArray());
        }

        /// <summary>True when the serial was already tested serial_retry times or more.</summary>
        public bool get_err_serial(string serial)
        {
            int anzahl;
            return serials.TryGetValue(serial, out anzahl) && anzahl >= serial_retry;
        }

        public void clear_anzahl_serials(string serial, string benutzer)
        {
            serials[serial] = 0;
            speichere_auftrag();
            add_log("Wiederholungen der Serial " + serial + " zurückgesetzt", benutzer, true);
        }

        /// <summary>More errors on this order than max_err_auft since the last release.</summary>
        public bool err_auftrag
        {
            get { return fehler - Math.Max(fehler_bei_freigabe, 0) > max_err_auft; }
        }

        public void auftragsfreigabe(string benutzer)
        {
            fehler_bei_freigabe = fehler;
            speichere_auftrag();
            add_log("Auftrag " + auftrag + " freigegeben", benutzer, true);
        }

        /// <summary>Withdraws the release of another order (its record is rewritten).</summary>
        public bool clear_auftragsfreigabe(string auftrag_nr)
        {
            schichtfuehrer anderer = new schichtfuehrer(log_pfad, sicherung_pfad, passwort, version, auftrag_nr, 0, serial_retry, max_err_auft);
            bool geaendert = false, hash_manip = false;
            string text = "";
            anderer.lade_artikel_datei(ref geaendert, ref hash_manip, ref text);
            if (text != "OK" || geaendert || anderer.fehler_bei_freigabe < 0) return false;
            anderer.fehler_bei_freigabe = -1;
            anderer.speichere_auftrag();
            return true;
        }

        /// <summary>Counts a tested serial; with only_bad, good units are not recorded.</summary>
        public void add_artikel(string serial, bool ok, bool only_bad)
        {
            if (!ok) fehler++;
            if (!(ok && only_bad))
            {
                int anzahl;
                serials.TryGetValue(serial, out anzahl);
                serials[serial] = anzahl + 1;
            }
            speichere_auftrag();
        }
    }

    /// <summary>A shift leader signs in (name and password from the user file) to confirm.</summary>
    public class frm_schichtfuehrer_meldung : Form
    {
        readonly schichtfuehrer schicht;
        public string user_name = "";
        TextBox txt_name;
        TextBox txt_passwort;

        public frm_schichtfuehrer_meldung(schichtfuehrer schicht, string text, bool nur_bestaetigen)
        {
            this.schicht = schicht;
            schicht.load_user();
            Label lbl = new Label { Text = text, Location = new Point(12, 12), Size = new Size(440, 90) };
            Label lbl_name = new Label { Text = "Schichtführer:", Location = new Point(12, 113), AutoSize = true };
            txt_name = new TextBox { Location = new Point(130, 110), Width = 200 };
            Label lbl_pw = new Label { Text = "Passwort:", Location = new Point(12, 143), AutoSize = true };
            txt_passwort = new TextBox { Location = new Point(130, 140), Width = 200, UseSystemPasswordChar = true };
            Button btn_ok = new Button { Text = nur_bestaetigen ? "Bestätigen" : "Freigeben", Location = new Point(286, 180), Size = new Size(80, 28) };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(372, 180), Size = new Size(80, 28), DialogResult = DialogResult.Cancel };
            btn_ok.Click += btn_ok_Click;
            Controls.AddRange(new Control[] { lbl, lbl_name, txt_name, lbl_pw, txt_passwort, btn_ok, btn_abbrechen });
            Text = "Schichtführer";
            ClientSize = new Size(464, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = btn_ok;
            CancelButton = btn_abbrechen;
        }

        void btn_ok_Click(object sender, EventArgs e)
        {
            string pw;
            if (schicht.user.TryGetValue(txt_name.Text.Trim(), out pw) && pw == txt_passwort.Text)
            {
                user_name = txt_name.Text.Trim();
                DialogResult = DialogResult.OK;
            }
            else
                MessageBox.Show("Name oder Passwort falsch.", "Schichtführer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
    }

    /// <summary>Shows the shift-leader log.</summary>
    public class frm_log : Form
    {
        public frm_log(schichtfuehrer schicht)
        {
            TextBox txt_log = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
            txt_log.Text = string.Join("\r\n", schicht.lese_log());
            Button btn_schliessen = new Button { Text = "Schließen", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { txt_log, btn_schliessen });
            CancelButton = btn_schliessen;
            Text = "Schichtführer Log";
            ClientSize = new Size(800, 450);
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
