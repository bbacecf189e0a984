/*
 * Loads the test station's settings from .shsw files in config_dir, connects to and polls the
 * cabinet devices, and runs order start, timer polling and shutdown for the form.
 * lade_config_algemein checks config.shsw against a hash stored in its second line, then fills
 * flags, paths, counts and channel lists on the form by fixed line positions. get_ausgabe_art
 * reads the output settings in the same way, and check_serialfile later uses them. verbinde_device
 * and aktu_geraete_status fill device_status with one row per device, in the same order that
 * fuelle_geraete_name uses for the device list. init_auftrag checks the adapter and devices before
 * it starts the timers; trm_input then watches the cabinet state, and closing the form stops the
 * threads and resets the devices before the process ends.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BIB_Schichtfuehrer;
using Pruefsystem.Dialoge;
using MySql.Data.MySqlClient;
using DeviceLib;
using Pruefsystem.Global;
using Npgsql;
using System.Diagnostics;

namespace Pruefsystem
{
    public partial class frm_pruefsystem : Form
    {


        #region Konfigurationsdateien einlesen
        /// <summary>
        /// Each setting in config.shsw sits at a fixed line index as "name;value", so the value is
        /// field 1 of that line's split. Inserting or removing a line shifts every later setting.
        /// The method returns false after showing a message on a hash mismatch, a failed user load
        /// or any exception, such as a missing file, too few lines or a non-numeric count. Fields
        /// assigned before the failure keep their new values.
        /// </summary>
        private bool lade_config_algemein ()
        {
            try
            {
                // ReadAllLines throws if the file is missing. That exception, and any index past
                // the end of the array below, is handled by the catch at the end of the method.
                string[] config_data = File.ReadAllLines(config_dir + "config.shsw");
                string hash_alt = config_data[1];
                config_data[1] = "";
                byte[] config_byt = string_arr_tobyte_arr(config_data);
                string hash_neu = make_hash_byt(config_byt);
                // A change to any other line, even in a comment-like header, makes the hashes
                // differ and stops loading here.
                if (hash_neu != hash_alt)
                {
                    MessageBox.Show("Es wurde in der Datei \"config.shsw\" eine Manipulation festgestellt.", "Manipulation!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return false;
                }

                string[] config_split;
                //Einheiten *
                config_split = config_data[2].Split(';');
                // This line and the RE_Abgleich line are compared in lower case. Every other flag
                // must be exactly "true", so "True" there reads as false.
                if (config_split[1].ToLower() == "true") einheiten = true;
                else einheiten = false;


                //Artikelnummer *
                config_split = config_data[3].Split(';');
                if (config_split[1] == "true") artikelnummer = true;
                else artikelnummer = false;

                //Artikelnummer automatische erkennung *
                config_split = config_data[4].Split(';');
                if (config_split[1] == "true") artikelnummer_auto = true;
                else artikelnummer_auto = false;

                //Auftragsnummer *
                config_split = config_data[5].Split(';');
                if (config_split[1] == "true") auftragsnummer = true;
                else auftragsnummer = false;

                //Auftragsnummer automatische erkennung *
                config_split = config_data[6].Split(';');
                if (config_split[1] == "true") auftragsnummer_auto = true;
                else auftragsnummer_auto = false;

                //Menge *
                config_split = config_data[7].Split(';');
                if (config_split[1] == "true") mengen_eingabe = true;
                else mengen_eingabe = false;

                //Schichtführung *
                config_split = config_data[8].Split(';');
                if (config_split[1] == "true") schichtfuehrer = true;
                else schichtfuehrer = false;

                //PasswordEncoder
                config_split = config_data[9].Split(';');
                PasswordEncoder decode = new PasswordEncoder();
                Schichtfuehrer_Passwort = decode.DecryptWithByteArray((config_split[1]));

                //schichtfuehrer_log_pfad *
                config_split = config_data[10].Split(';');
                Schichtfuehrer_Log_pfad = config_split[1];

                //schichtfuehrer_serial_retry *
                config_split = config_data[11].Split(';');
                // Convert.ToInt16 throws on text that is not a number or lies outside
                // -32768..32767, and the method then fails through the outer catch. This applies
                // to all four count fields.
                Schichtfuehrer_serial_retry = Convert.ToInt16(config_split[1]);

                //schichtfuehrer_max_err_auft *
                config_split = config_data[12].Split(';');
                Schichtfuehrer_max_err_auft = Convert.ToInt16(config_split[1]);

                //Schichtfuehrer_sicherung_pfad *
                config_split = config_data[13].Split(';');
                Schichtfuehrer_sicherung_pfad = config_split[1];

                //schichtfuehrer_add_only_bad *
                config_split = config_data[14].Split(';');
                if (config_split[1] == "true") schichtfuehrer_add_only_bad = true;
                else schichtfuehrer_add_only_bad = false;

                //sperre_pruefsystem_nach_fehler *
                config_split = config_data[15].Split(';');
                if (config_split[1] == "true") sperre_pruefsystem_nach_fehler = true;
                else sperre_pruefsystem_nach_fehler = false;

                //sperre_pruefsystem_nach_fehler_anzahl *
                config_split = config_data[16].Split(';');
                sperre_pruefsystem_nach_fehler_anzahl = Convert.ToInt16(config_split[1]);

                //einheiten_komma_stellen *
                config_split = config_data[17].Split(';');
                einheiten_komma_stellen = Convert.ToInt16(config_split[1]);


                //reset_usb_port *
                config_split = config_data[18].Split(';');
                if (config_split[1] == "true") reset_usb_port = true;
                else reset_usb_port = false;

                //reset_usb_Port_name *
                config_split = config_data[19].Split(';');
                reset_usb_port_name = config_split[1];

                //reset_usb_user_name *
                config_split = config_data[20].Split(';');
                reset_usb_user_name = config_split[1];

                //reset_usb_user_passwort *
                config_split = config_data[21].Split(';');
                reset_usb_user_passwort = config_split[1];

                config_split = config_data[22].Split(';');
                if (config_split[1] == "true") save_debug_log = true;
                else save_debug_log = false;

                config_split = config_data[23].Split(';');
                save_debug_log_pfad = config_split[1];


                // The shift leader menu entry is disabled when that feature is off. It is not
                // re-enabled here when the feature is on.
                if (schichtfuehrer == false)
                    TSM_schichtfuehrer.Enabled = false;


                // Whatever value system_sperre has at this point decides the outcome. When it is
                // set, lst_serials receives sperre_pruefsystem_nach_fehler_anzahl copies of one
                // fixed serial string, so a count of 3 adds three entries and 0 or a negative
                // count adds none. Exceptions in this block are ignored so that loading continues.
                try
                {
                    if (system_sperre == true)
                    {
                        for (int i = 0; i < sperre_pruefsystem_nach_fehler_anzahl; i++)
                            lst_serials.Add("0101010101010101010101");
                    }
                }
                catch { ;}

                // This check uses the log path, backup path, password and the two counts parsed
                // above, so it must stay after them. The order number is taken from the label as
                // it reads now, and the 0 is passed as it stands. If load_user fails, the whole
                // configuration counts as not loaded.
                if (schichtfuehrer == true)
                {
                    schichtfuehrer dr = new schichtfuehrer(Schichtfuehrer_Log_pfad, Schichtfuehrer_sicherung_pfad, Schichtfuehrer_Passwort, version(), lbl_Auftragsnummer.Text, 0, Schichtfuehrer_serial_retry, Schichtfuehrer_max_err_auft);
                    if (dr.load_user() == false)
                    {
                        MessageBox.Show("Kann User nicht laden.", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        return false;
                    }
                }

                config_split = config_data[24].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// MULTI
                {
                    if (config_split[i] != "")
                        lst_hft_ain_multi.Add(config_split[i]);
                }

                config_split = config_data[25].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// HFT_AOUT_MULTI
                {
                    if (config_split[i] != "")
                        lst_hft_aout_multi.Add(config_split[i]);
                }

                config_split = config_data[26].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AOUT_MULTI
                {
                    if (config_split[i] != "")
                        list_ft_aout_multi.Add(config_split[i]);
                }

                config_split = config_data[27].Split(';');
                for (int i = 1; i < config_split.Length; i++)					//FT_AOUT_0_10
                {
                    if (config_split[i] != "")
                        list_ft_aout_0_10.Add(config_split[i]);
                }

                config_split = config_data[28].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AOUT_10_10
                {
                    if (config_split[i] != "")
                        list_ft_aout_10_10.Add(config_split[i]);
                }

                config_split = config_data[29].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AOUT_0_20
                {
                    if (config_split[i] != "")
                        list_ft_aout_0_20.Add(config_split[i]);
                }

                config_split = config_data[30].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AOUT_4_20
                {
                    if (config_split[i] != "")
                        list_ft_aout_4_20.Add(config_split[i]);
                }

                config_split = config_data[31].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AIN_MULTI 
                {
                    if (config_split[i] != "")
                        list_ft_ain_multi.Add(config_split[i]);
                }

                config_split = config_data[32].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AIN_0_10 
                {
                    if (config_split[i] != "")
                        list_ft_ain_0_10.Add(config_split[i]);
                }

                config_split = config_data[33].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AIN_10_10
                {
                    if (config_split[i] != "")
                        list_ft_ain_10_10.Add(config_split[i]);
                }

                config_split = config_data[34].Split(';');
                for (int i = 1; i < config_split.Length; i++)					// FT_AIN_0_20
                {
                    if (config_split[i] != "")
                        list_ft_ain_0_20.Add(config_split[i]);
                }

                config_split = config_data[35].Split(';');						// FT_AIN_4_20
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_ft_ain_4_20.Add(config_split[i]);
                }

                config_split = config_data[36].Split(';');						// RE_Abgleich
                if (config_split[1].ToLower() == "true") reabgleich_erlauben = true;
                else reabgleich_erlauben = false;

                config_split = config_data[37].Split(';');						// HFT_AIN_MULTI_SW 
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_hft_ain_multi_sw.Add(config_split[i]);
                }

                config_split = config_data[38].Split(';');						// HFT_AIN_MULTI_SCIL 
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_hft_ain_multi_SCIL.Add(config_split[i]);
                }


                config_split = config_data[39].Split(';');						// HFT_AOUT_MULTI_SCIL
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_hft_aout_multi_SCIL.Add(config_split[i]);
                }

                config_split = config_data[40].Split(';');						// FT_AIN_MULTI_SCIL
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_ft_ain_multi_SCIL.Add(config_split[i]);
                }


                config_split = config_data[41].Split(';');						// FT_AIN_MULTI_SW
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_ft_ain_multi_sw.Add(config_split[i]);
                }

                config_split = config_data[42].Split(';');						// FT_AOUT_MULTI_SCIL
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_ft_aout_multi_SCIL.Add(config_split[i]);
                }

                config_split = config_data[43].Split(';');						// HFT_AIN_RDT
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_hft_ain_rdt.Add(config_split[i]);
                }

                config_split = config_data[44].Split(';');						// FT_AIN_RDT
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_ft_ain_rdt.Add(config_split[i]);
                }

                config_split = config_data[45].Split(';');						// HFT_AIN_TH
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_hft_ain_th.Add(config_split[i]);
                }

                config_split = config_data[46].Split(';');						// FT_AIN_TH
                for (int i = 1; i < config_split.Length; i++)
                {
                    if (config_split[i] != "")
                        list_ft_ain_th.Add(config_split[i]);
                }

                config_split = config_data[47].Split(';');
                if (config_split[1] == "true") artikelnummer_ignor_adapter = true;
                else artikelnummer_ignor_adapter = false;

                config_split = config_data[48].Split(';');
                if (config_split[1] == "true") use_relais_for_ohm = true;
                else use_relais_for_ohm = false;

                config_split = config_data[49].Split(';');
                if (config_split[1] == "true") fix_lenght_modulinfos = true;
                else fix_lenght_modulinfos = false;
                // True is returned only when the hash matched, every line parsed and the shift
                // leader user, if enabled, loaded.
                return true;
            }
            catch
            {
                MessageBox.Show("Kann allgemeine Konfiguration nicht auslesen.", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }

        }

        /// <summary>
        /// This check only has an effect when both file output and ausgabe_file_vorhanden are on.
        /// In every other case it returns true. With location "D:\out" and serial "123", it tests
        /// whether "D:\out\123.txt" exists.
        /// </summary>
        public bool check_serialfile(string serial)
        {
            if (ausgabe_File == true)
            {
                if (ausgabe_file_vorhanden == false)
                    return true;
                else
                    return File.Exists(ausgabe_file_speicherort + "\\" + serial + ".txt");
            }
            else
                return true;

        }

        /// <summary>
        /// This only proves that all eight tolerance files can be read. Their contents are read and
        /// then discarded. The first failing read shows the message and returns false without
        /// trying the rest.
        /// </summary>
        private bool check_Prueftoleranz()
        {
            try
            {
                // The order of reads decides which missing file stops the check first. Every file
                // is required.
                string[] io_out = File.ReadAllLines(config_dir + "pruef_config_io_link_out.shsw");
                string[] io_in = File.ReadAllLines(config_dir + "pruef_config_io_link_in.shsw");
                string[] io_abgleich = File.ReadAllLines(config_dir + "pruef_config_io_link_abgleich.shsw");

                string[] io_out_sw = File.ReadAllLines(config_dir + "pruef_config_io_link_out_sw.shsw");
                string[] io_in_sw = File.ReadAllLines(config_dir + "pruef_config_io_link_in_sw.shsw");
                string[] io_abgleich_sw = File.ReadAllLines(config_dir + "pruef_config_io_link_abgleich_sw.shsw");

                string[] io_rtd = File.ReadAllLines(config_dir + "pruef_config_io_link_rtd.shsw");
                string[] io_th = File.ReadAllLines(config_dir + "pruef_config_io_link_th.shsw");
                return true;
            }
            catch
            {
                MessageBox.Show("Kann Konfiguration für Prüftoleranzen nicht auslesen.", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }

        }

        /// <summary>
        /// The parameter file passes only with exactly 98 lines, so one extra or missing line fails
        /// it. A missing file also returns false, but without a message, unlike the other loaders.
        /// </summary>
        private bool check_parameter()
        {
            try
            {
                string[] parameter = File.ReadAllLines(config_dir + "pruef_config_parameter.shsw");
                if (parameter.Length == 98)
                    return true;
                else
                    return false;

            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// passwd is taken from field 1 of the first line. It is assigned only after the read and
        /// split succeed, so on failure it keeps its previous value.
        /// </summary>
        private bool check_passwd()
        {
            try
            {
                string[] config_data = File.ReadAllLines(config_dir + "passwd.shsw");
                string[] config_split = config_data[0].Split(';');
                passwd = config_split[1];
                return true;
            }
            catch
            {
                return false;
            }
        }

        private bool check_file_system_sperr()
        {
            try
            {
                string[] config_data = File.ReadAllLines(config_dir + "system.shsw");
                string[] config_split = config_data[2].Split(';');
                if (config_split[1] == "true")
                    return true;
                else
                    return false;
            }
            catch
            {

                return false;
            }

        }
        /// <summary>
        /// Writes the three-line lock file: a header with version and time, the hash line, and
        /// "Sperre;true;" or "Sperre;false;". bool.ToString gives "True" or "False", and ToLower
        /// makes it match the "true" compare in check_file_system_sperr.
        /// </summary>
        private void system_sperre_write(bool sperre)
        {
            string[] config_data = new string[3];
            config_data[0] = "File: system.shsw Version: " + version() + ", Datum: " + DateTime.Now.ToString() + " ";
            config_data[0] += "Beschreibung; Wert";
            config_data[1] = "";
            config_data[2] = "Sperre;" + sperre.ToString().ToLower() + ";";

            try
            {
                byte[] konfig_datei = string_arr_tobyte_arr(config_data);

                config_data[1] = make_hash_byt(konfig_datei);
            }
            catch
            {
                // If hashing throws, the message is shown and the file is still written below,
                // with an empty hash line.
                MessageBox.Show("Fehler Nr: 2111");
            }

            // Write errors such as a missing directory or a locked file are not caught here and
            // reach the caller.
            File.WriteAllLines(config_dir + "system.shsw", config_data);
        }
        #endregion
        #region IO Funktionen
        private bool get_ausgabe_art()
        {
            try
            {


                string[] config_data = File.ReadAllLines(config_dir + "ausgabe.shsw");
                string[] config_split = config_data[1].Split('#');
                if (config_split[1] == "1")
                    ausgabe_Unterschrift = true;
                else
                    ausgabe_Unterschrift = false;


                if (config_split[2] == "1")
                    ausgabe_Database = true;
                else
                    ausgabe_Database = false;

                if (config_split[3] == "1")
                    ausgabe_File = true;
                else
                    ausgabe_File = false;


                if (config_split[4] == "1")
                    ausgabe_valdalio_db = true;
                else
                    ausgabe_valdalio_db = false;

                string[] File_server = config_data[2].Split('#');
                string[] database_mysql = config_data[3].Split('#');
                ausgabe_data_adress = database_mysql[1];
                ausgabe_data_user = database_mysql[2];
                ausgabe_data_pass = database_mysql[3];
                ausgabe_data_name = database_mysql[4];
                ausgabe_data_port = database_mysql[5];

                string[] File_data = config_data[4].Split('#');
                ausgabe_file_speicherort = File_data[1];
                ausgabe_file_name_FT = File_data[2];
                ausgabe_file_name_HFT = File_data[3];
                // ausgabe_file_vorhanden decides whether check_serialfile requires an existing
                // per-serial file.
                ausgabe_file_vorhanden = File_data[4] == "1";


                string[] valdalio_database_mysql = config_data[5].Split('#');
                Valdalio_DB_server = valdalio_database_mysql[1];
                Valdalio_DB_UID = valdalio_database_mysql[2];
                Valdalio_DB_PWD = valdalio_database_mysql[3];
                Valdalio_DB_Database = valdalio_database_mysql[4];
                Valdalio_DB_pruefgeraet_nr = valdalio_database_mysql[5];
                Valdalio_DB_File_Pfad = valdalio_database_mysql[6];
                // Fields 7 to 9 are flags that are true only for exactly "1". Field 10 must be a
                // number that fits in a short, or the method fails.
                ausgabe_valdalio_db_laser = valdalio_database_mysql[7] == "1";
                ausgabe_valdalio_db_enzel = valdalio_database_mysql[8] == "1";
                ausgabe_valdalio_db_only_good = valdalio_database_mysql[9] == "1";
                provider = Convert.ToInt16(valdalio_database_mysql[10]);
                return true;
            }
            catch
            {
                MessageBox.Show("Kann Ausgabenkonfigurationsdatei nicht auslesen.", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
        }

        #endregion

        #region Auftrag
        /// <summary>
        /// The label is shown and messages are pumped first so that it is painted before the
        /// adapter check blocks the UI thread. check_pruefadapter stays true while the adapter and
        /// the device dialog are checked, and it is reset at the end on every path that returns
        /// normally.
        /// </summary>
        void init_auftrag(bool restart)
        {
            label8.Visible = true;
            Application.DoEvents();

            this.Cursor = Cursors.WaitCursor;
            hwd_schrank_info.check_pruefadapter = true;
            check_cube_adapter();

            // The first call opens the check dialog with false, because firstrun is still true.
            // Every later call opens it with true, which is what TSM_Check_Click also passes.
            frm_device_check dlg_checks = new frm_device_check(this, !firstrun);
            firstrun = false;
            this.Cursor = Cursors.Default;
            DialogResult res = dlg_checks.ShowDialog();
            label8.Visible = false;

            // The order is only captured when the dialog returns OK, or always in the Debug
            // version. In every other case the timers stay as they were and erfasse_auftrag is not
            // called.
            if (res == DialogResult.OK || version() == "Debug")
            {
                add_debug_log("Auftragserfassung mit debug Infos");
                clear_pruefergebnis();
                trm_device.Enabled = true;
                // The device timer is set to 1000 ms and the input timer to 500 ms. trm_input_Tick
                // is the handler for the input timer in this file.
                trm_device.Interval = 1000;
                trm_input.Interval = 500;
                trm_input.Enabled = true;
                Application.DoEvents();
                hwd_schrank_info.check_pruefadapter = false;
                hwd_schrank_geraete.dev_cube.Set_Bit(0, true);

                // An empty quantity counts as "0". Text in lbl_menge or lbl_ges that is not a
                // number throws out of this method, because nothing here catches it.
                if (lbl_menge.Text == "")
                    lbl_menge.Text = "0";
                // restart is only forwarded when the quantity is larger than the total. With
                // quantity 10 and total 4, the caller's restart value is passed; with quantity 4
                // and total 4, false is always passed.
                if (Convert.ToInt16(lbl_menge.Text) > Convert.ToInt16(lbl_ges.Text))
                {
                    erfasse_auftrag(true, restart);
                }
                else
                {
                    erfasse_auftrag(true, false);
                }
            }
            hwd_schrank_info.check_pruefadapter = false;
        }
        #endregion
        #region Beenden



        /// <summary>
        /// A running test is only interrupted if the user confirms. Answering No cancels the close.
        /// Any exception while checking worker, for example when it was never created, is ignored
        /// and closing continues.
        /// </summary>
        private void frm_pruefsystem_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (worker.IsAlive == true)
                {
                    if (MessageBox.Show("Noch bei der Prüfung. Wirklich beenden?", "Frage?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
            catch { ;}
            try
            {
                // Every shutdown step has its own try, so one failing device does not skip the
                // steps after it. The exceptions are not reported.
                worker.Abort();
                worker.Abort();
                worker.Abort();
                worker.Abort();
                worker.Abort();
            }
            catch { ;}

            try
            {
                hwd_schrank_geraete.dev_netzteil.Reset();
            }
            catch { ;}

            try
            {
                hwd_schrank_geraete.dev_matrix.Reset();
            }
            catch { ;}

            try
            {
                hwd_schrank_geraete.dev_multimerter.Reset();
            }
            catch { ;}

            try
            {
                hwd_schrank_geraete.dev_cube.Reset();
            }
            catch { ;}

            try
            {
                hwd_schrank_geraete.dev_IOlink.Disconnect();
            }
            catch { ;}

            // The five disconnects share one try, so an exception in an early one skips the
            // disconnects that follow it.
            try
            {
                hwd_schrank_geraete.dev_netzteil.Disconnect();
                hwd_schrank_geraete.dev_matrix.Disconnect();
                hwd_schrank_geraete.dev_multimerter.Disconnect();
                hwd_schrank_geraete.dev_cube.Disconnect();
                hwd_schrank_geraete.dev_led.eyeVision_disconnect();
            }
            catch { ;}

            try
            {
                proc_eyevision.Kill();
            }
            catch { ;}
            try
            {
                Cubeworker.Abort();
                Cubeworker.Abort();
                Cubeworker.Abort();
                Cubeworker.Abort();
                Cubeworker.Abort();
            }
            catch { ;}

            // Environment.Exit ends the whole process even if threads are still running, so
            // nothing after the close event runs in this form.
            Environment.Exit(0);
        }
        #endregion
        #region Hardware Verbindung
        /// <summary>
        /// In the Debug version the user can choose simulation. That adds seven success rows and
        /// returns without clearing the list or touching any device. Otherwise the list is cleared
        /// and gets exactly one row per device, in the order of fuelle_geraete_name: power supply,
        /// matrix, cube, camera, multimeter, calibrator and IO-Link. Each row holds either the
        /// success text or the exception message, and aktu_geraete_status later relies on that
        /// text.
        /// </summary>
        private void verbinde_device()
        {
            if (version() == "Debug")
            {
                DialogResult dr = MessageBox.Show("Geräte Simulieren? ", "Simulation", MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes)
                {
                    device_status.Items.Add("Verbindung hergestellt");
                    device_status.Items.Add("Verbindung hergestellt");
                    device_status.Items.Add("Verbindung hergestellt");
                    device_status.Items.Add("Verbindung hergestellt");
                    device_status.Items.Add("Verbindung hergestellt");
                    device_status.Items.Add("Verbindung hergestellt");
                    device_status.Items.Add("Verbindung hergestellt");
                    return;
                }
            }
            device_status.Items.Clear();

            try
            {
                hwd_schrank_geraete.dev_netzteil.Connect();
                device_status.Items.Add("Verbindung hergestellt");
                hwd_schrank_geraete.dev_netzteil.Reset();
            }
            catch (Exception ex)
            {
                device_status.Items.Add(ex.Message);
            }
            try
            {
                hwd_schrank_geraete.dev_matrix.Connect();
                device_status.Items.Add("Verbindung hergestellt");
                hwd_schrank_geraete.dev_matrix.Reset();
            }
            catch (Exception ex)
            {
                device_status.Items.Add(ex.Message);
            }
            try
            {
                hwd_schrank_geraete.dev_cube.Connect();
                device_status.Items.Add("Verbindung hergestellt");
                hwd_schrank_geraete.dev_cube.Reset();
                // The cube polling thread is started only after the cube has connected and been
                // reset. If either fails, Cubeworker is not created here, and check_cube_adapter
                // has no fresh adapter bits to read.
                Cubeworker = new Thread(new ThreadStart(check_cube));
                Cubeworker.Start();
            }
            catch (Exception ex)
            {
                device_status.Items.Add(ex.Message);
            }


            try
            {
                // When either LED override menu item is checked, a debug line is logged and the
                // LED row counts as connected whatever the camera does.
                if (TSM_IgnorLED.Checked == true || TSM_manuelLED.Checked == true) add_debug_log("LED Runtime Ignorieren");
                // The single & evaluates both sides, so eyeVision_connect is attempted even when
                // EyeVision_prozess_läuft is false. The row only counts as connected when both are
                // true or an override is set.
                if ((EyeVision_prozess_läuft & hwd_schrank_geraete.dev_led.eyeVision_connect()) || TSM_IgnorLED.Checked == true || TSM_manuelLED.Checked == true)
                    device_status.Items.Add("Verbindung hergestellt");
                else
                    device_status.Items.Add("Runtime: " + proc_eyevision.Responding + " Socket: Fehler");
            }
            catch
            {
                // If the connect call or the Responding property throws, the row shows the process
                // flag with a socket error instead.
                device_status.Items.Add("Runtime: " + EyeVision_prozess_läuft + " Socket: Fehler");

            }

            try
            {
                hwd_schrank_geraete.dev_multimerter.Connect();
                device_status.Items.Add("Verbindung hergestellt");
            }
            catch (Exception ex)
            {
                device_status.Items.Add(ex.Message);
            }
            try
            {
                hwd_schrank_geraete.dev_kalibrator.Connect();
                device_status.Items.Add("Verbindung hergestellt");
            }
            catch (Exception ex)
            {
                device_status.Items.Add(ex.Message);
            }
            try
            {
                hwd_schrank_geraete.dev_IOlink.Connect();
                device_status.Items.Add("Verbindung hergestellt");
            }
            catch (Exception ex)
            {
                device_status.Items.Add(ex.Message);
            }



        }




        /// <summary>
        /// Writes the device mode byte to the parameter server address: index is the high byte,
        /// subindex the low byte (0x4400 -> index 0x44, subindex 0x00, as switch_mode reads back).
        /// </summary>
        public void setParameterServer_DeviceMode(cls_IOLink master, uint adresse, byte modus)
        {
            master.WriteDeviceData((int)(adresse >> 8), (int)(adresse & 0xFF), new byte[] { modus });
        }

        /// <summary>
        /// The seven names are added in the same order that verbinde_device and aktu_geraete_status
        /// use for device_status. Each name is written to the debug log after the list is filled.
        /// </summary>
        private void fuelle_geraete_name()
        {
            add_debug_log("Start");
            device.Items.Clear();
            device.Items.Add("Toellner8842 - Dual Power Supply ");
            device.Items.Add("LXI Matrix - Multi IO");
            device.Items.Add("Valdalio Cube 20");
            device.Items.Add("EyeVision LED");
            device.Items.Add("Keithley 2000 - Multimeter");
            device.Items.Add("Martel 3001 - Kalibrator");
            device.Items.Add("IOLink Master");

            for (int i = 0; i < device.Items.Count; i++)
            {
                add_debug_log("Add Device Name: \t" + device.Items[i].ToString());
            }
        }


        /// <summary>
        /// The loop runs for indexes 0 through 5 and adds the first six lines of the address file
        /// to device_ip. A file with fewer than six lines throws, shows the message and returns
        /// false, and device_ip keeps the lines added before the failure.
        /// </summary>
        private bool fuelle_geraete_addressen()
        {
            try
            {
                device_ip.Items.Clear();
                string[] config_data;
                config_data = File.ReadAllLines(config_dir + "geräte_adresse.shsw");

                for (int i = 0; i <= 5; i++) //Geändert wegen IO Master
                {
                    device_ip.Items.Add(config_data[i]);
                    add_debug_log("Add Device Adresse: \t " + config_data[i].ToString());
                }
                return true;
            }
            catch
            {
                MessageBox.Show("Konnte Konfigurationsdatei für Geräteadressen nicht finden", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return false;
            }
        }

        /// <summary>
        /// With fast false, every row is rebuilt from live device queries in the fixed device
        /// order. With fast true, only the rows already in the list are checked. Each query catches
        /// only ArgumentException, so other exception types leave the method. The result is false
        /// when any row is not the success text, except in the Debug version. An empty list returns
        /// true.
        /// </summary>
        public bool aktu_geraete_status(bool fast)
        {

            if (fast == false)
            {
                device_status.Items.Clear();
                try
                {
                    // The return value of isAktiv is not used. The power supply row fails only
                    // when the call throws an ArgumentException.
                    hwd_schrank_geraete.dev_netzteil.isAktiv();

                    device_status.Items.Add("Verbindung hergestellt");
                }
                catch (ArgumentException ex)
                {
                    device_status.Items.Add(ex.Message);
                }
                try
                {
                    string identifikation = "";

                    hwd_schrank_geraete.dev_matrix.Identifikation(ref identifikation);
                    device_status.Items.Add("Verbindung hergestellt");
                }
                catch (ArgumentException ex)
                {
                    device_status.Items.Add(ex.Message);
                }
                try
                {
                    hwd_schrank_geraete.dev_cube.Identifikation();
                    device_status.Items.Add("Verbindung hergestellt");
                }
                catch (ArgumentException ex)
                {
                    device_status.Items.Add(ex.Message);
                }

                // The camera is disconnected first so that the following connect gives a fresh
                // result. When it fails, the else branch calls eyeVision_connect a second time and
                // puts that return value into the row.
                hwd_schrank_geraete.dev_led.eyeVision_disconnect();
                // The LED row counts as connected when the camera connects or either LED override
                // menu item is checked, as in verbinde_device.
                if (hwd_schrank_geraete.dev_led.eyeVision_connect() == true || TSM_IgnorLED.Checked == true || TSM_manuelLED.Checked == true)
                    device_status.Items.Add("Verbindung hergestellt");
                else
                    device_status.Items.Add(hwd_schrank_geraete.dev_led.eyeVision_connect());
                try
                {
                    hwd_schrank_geraete.dev_multimerter.Reset();
                    device_status.Items.Add("Verbindung hergestellt");
                }
                catch (ArgumentException ex)
                {
                    device_status.Items.Add(ex.Message);
                }
                try
                {
                    hwd_schrank_geraete.dev_kalibrator.Reset();
                    device_status.Items.Add("Verbindung hergestellt");
                }
                catch (ArgumentException ex)
                {
                    device_status.Items.Add(ex.Message);
                }

                try
                {
                    // Unlike the other devices, the IO-Link row depends on the return value of
                    // isAktiv. A false result adds a row asking for the device to be unplugged
                    // from USB.
                    if (hwd_schrank_geraete.dev_IOlink.isAktiv() == true)
                        device_status.Items.Add("Verbindung hergestellt");
                    else
                        device_status.Items.Add("Verbindung nicht hergestellt. Device vom USB trennen");
                }
                catch (ArgumentException ex)
                {
                    device_status.Items.Add(ex.Message);
                }

            }
            // For example, rows "Verbindung hergestellt" and "Timeout" return false outside Debug,
            // because the second row differs from the success text.
            for (int i = 0; i < device_status.Items.Count; i++)
            {
                if (device_status.Items[i].ToString() != "Verbindung hergestellt")
                    if (version() != "Debug")
                        return false;
            }
            return true;
        }

        /// <summary>
        /// The full status refresh runs before the check dialog opens, so the dialog sees current
        /// rows. The dialog gets true here, as on every init_auftrag call after the first.
        /// </summary>
        private void TSM_Check_Click(object sender, EventArgs e)
        {
            aktu_geraete_status(false);
            frm_device_check dlg_checks = new frm_device_check(this, true);
            dlg_checks.ShowDialog();
        }

        #endregion

        #region Bedienung
        /// <summary>
        /// When an article number is already shown, the change dialog decides. Yes starts a new
        /// order with restart false, No starts one with restart true, and any other result, such as
        /// closing the dialog, does nothing. Without an article number, a new order starts directly
        /// with restart false.
        /// </summary>
        private void TSM_auftrag_Click(object sender, EventArgs e)
        {

            if (lbl_Artikelnummer.Text != "")
            {
                frm_auftrags_wechsel frm_auftrag = new frm_auftrags_wechsel();
                DialogResult res = DialogResult.None;
                res = frm_auftrag.ShowDialog();
                if (res == DialogResult.Yes)
                {
                    init_auftrag(false);
                }

                if (res == DialogResult.No)
                {
                    init_auftrag(true);
                }
            }
            else
                init_auftrag(false);


        }
        #endregion

        #region Timer
        /// <summary>
        /// Close raises frm_pruefsystem_FormClosing, which can still be cancelled when a test is
        /// running. Otherwise it ends the process.
        /// </summary>
        private void TSM_beenden_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Each tick copies the reset checkbox into reset_modul_abgleich and rebuilds the
        /// diagnostic text from the cabinet state, the adapter codes and the module type.
        /// </summary>
        private void trm_input_Tick(object sender, EventArgs e)
        {
            reset_modul_abgleich = chk_reset_prüefling.Checked;
            label7.Text = "Status: " + start.ToString() + "    " + stop.ToString();

            lbl_Schrank.Text = "vor_Nothalt: " + hwd_schrank_info.FI_vor_Nothalt.ToString() + ", " + hwd_schrank_info.F_vor_Nothalt.ToString() + "\nnach Nothalt: " + hwd_schrank_info.FI_nach_Nothalt.ToString() + ", " + hwd_schrank_info.F_nach_Nothalt.ToString()
                + "\n24Vort: " + hwd_schrank_info.F_24Volt.ToString()
                + "\nMico: " + hwd_schrank_info.F_Mico.ToString()
                + "\nAdapter_OT: " + hwd_schrank_info.adapter_typ_OT.ToString() +
                "\nAdapter_UT: " + hwd_schrank_info.adapter_typ_UT.ToString() +
                "\nAdapter_HFT: " + HFT.ToString() +
                "\nAdapter_FT: " + FT.ToString() +
                "\nOnlyTEST: " + only_testmodus_test.ToString() +
                "\nCheckAdapter " + hwd_schrank_info.check_pruefadapter.ToString() +
                "\n\nModultyp: " + modul_typ.ToString() + " - " + get_modul_name(modul_typ);

            // The timer is stopped before the emergency stop message, so further ticks cannot
            // stack more message boxes. Hide and Close then lead into the closing handler.
            if (hwd_schrank_info.notaus == true)
            {
                trm_input.Enabled = false;
                MessageBox.Show("Notaus wurde betätigt! \nProgramm wird beendet!", "Hilfe!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                this.Hide();
                this.Close();
            }
            else if (hwd_schrank_info.lichtvorhang_unterbrochen == true)
            {
                // When the light curtain is broken, only the cube is reset. The timer pauses while
                // the message is open and keeps polling afterwards.
                hwd_schrank_geraete.dev_cube.Reset();
                trm_input.Enabled = false;
                MessageBox.Show("Lichtvorhang wurde unterbrochen!", "Hilfe!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                trm_input.Enabled = true;
            }
        }

        /// <summary>
        /// Reads the digits from right to left, with the place value doubling at each step. For
        /// "11011" that gives 1·1 + 1·2 + 0·4 + 1·8 + 1·16 = 27. An empty string gives 0. Any
        /// non-digit character makes Convert.ToInt16 throw. A digit above 1 is still multiplied in,
        /// so "2" gives 2.
        /// </summary>
        public int BinToInt(string binaryNumber)
        {
            int base_ = 1;
            int rValue = 0;
            for (int i = binaryNumber.Length - 1; i >= 0; i--)
            {
                var digit = Convert.ToInt16(binaryNumber[i].ToString());
                rValue += digit * base_;
                base_ *= 2;
            }
            return rValue;
        }

        /// <summary>
        /// Runs on the calling thread and retries until the top adapter code is 27 ("IO-Link HFT")
        /// or 28 ("IO-Link FT"), or until ten attempts have been made. The ignore menu item sets
        /// the top code to 27 without reading any bits. Exceptions inside the loop are swallowed,
        /// so the caller cannot tell a failure from success; only the label or the message shows
        /// the result.
        /// </summary>
        public void check_cube_adapter()
        {
            try
            {
                int errcounter = 0;
                while (true)
                {
                    if (ignorAdapterCubeToolStripMenuItem.Checked == true)
                    {
                        hwd_schrank_info.adapter_typ_OT = 27;
                        break;
                    }

                    // The counter goes up before each read. The tenth pass without a match is
                    // therefore the last one.
                    errcounter++;

                    // While cube_check_laeuft is true, the loop waits in 10 ms steps and keeps
                    // pumping messages, so the form stays responsive while the adapter bits are
                    // being updated.
                    while (cube_check_laeuft == true)
                    {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }

                    // The bit strings from hwd_schrank_info are converted to numbers with
                    // BinToInt. Only the top code decides whether the adapter is accepted; the
                    // bottom code is only displayed.
                    hwd_schrank_info.adapter_typ_OT = BinToInt(hwd_schrank_info.adapter_bin_OT);
                    hwd_schrank_info.adapter_typ_UT = BinToInt(hwd_schrank_info.adapter_bin_UT);
                    Application.DoEvents();

                    if (hwd_schrank_info.adapter_typ_OT == 27)
                    {
                        lbl_adapter.Text = "IO-Link HFT";
                        break;
                    }
                    else if (hwd_schrank_info.adapter_typ_OT == 28)
                    {
                        lbl_adapter.Text = "IO-Link FT";
                        break;
                    }
                    else
                   if (errcounter >= 10)
                    {
                        Thread.Sleep(100);


                        // After ten failed passes the label shows both codes, and the message says
                        // that no test can run.
                        lbl_adapter.Text = "Adapter unbekannt  OT: " + hwd_schrank_info.adapter_typ_OT.ToString() + "  UT: " + hwd_schrank_info.adapter_typ_UT.ToString();
                        MessageBox.Show("Bitte richtiges Prüfgerät oder Adapter anschließen\nEs kann keine Prüfung ausgeführt werden.", "Fehlender Adapter", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        break;

                    }
                    // The 500 ms pause between passes means that ten failures take at least about
                    // 4.5 s, plus any time spent waiting on cube_check_laeuft.
                    Thread.Sleep(500);
                }
            }
            catch
            { ;}

        }

        #endregion

    }



}
