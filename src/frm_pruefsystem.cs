/*
 * Main window of an IO-Link test station. The constructor prepares hidden helper lists, two helper
 * forms that receive this form, station codes and a debug log file name. The Load handler resolves
 * the configuration folder under the user profile, reads marker files and configuration, and opens
 * the matching editor dialog for each check that fails. It then finds or launches an external
 * runtime process and builds the device driver objects from the address list. Every check runs a
 * second time, and the program exits if any still fails. Last, it adapts the layout, maximizes the
 * window and starts an order unless a lock applies.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Npgsql;
using MySql.Data.MySqlClient;
using Pruefsystem.Editoren;
using DeviceLib;
using IO_Adapter;
using System.Diagnostics;
using System.Text.RegularExpressions;
using EyeVisionDLL;
using Pruefsystem.Editoren.artikel;
using BIB_Schichtfuehrer;


namespace Pruefsystem
{
    public partial class frm_pruefsystem : Form
    {
        schichtfuehrer schicht;

        /// <summary>
        /// Load creates this with both adapter bit strings set to nine '0' characters. It is
        /// public, so other forms holding a reference to this window can read it.
        /// </summary>
        public str_schrank hwd_schrank_info;
        /// <summary>
        /// Holds the driver objects that init_geraete_klassen creates; every slot stays unset until
        /// that method reaches it.
        /// </summary>
        str_geraete_schrank hwd_schrank_geraete;

        List<string> lst_serials = new List<string>();

        /// <summary>
        /// Load builds this thread over only_pruefung but does not call Start on it.
        /// </summary>
        Thread worker;
        Thread Cubeworker;

        public string passwd = "test";

        /// <summary>
        /// Set once in Load from check_file_system_sperr, before any configuration is loaded.
        /// </summary>
        bool system_sperre = false;

        public bool zusatz_infos = true;
        public bool debug_infos = false;
        /// <summary>
        /// Load swaps this default for the current user's profile folder plus the same subfolder
        /// when that profile path is not empty. All marker file paths are built by plain
        /// concatenation, so the value must end with a backslash.
        /// </summary>
        public string config_dir = "C:\\Users\\Pruef_config_iolink\\"; //Zielpfad der Konfigurationsdateien

        //Geräte Variablen
        public ListBox device;
        /// <summary>
        /// A list box that is never placed on the form and serves only as an ordered string list.
        /// init_geraete_klassen reads it by position: 0 power supply, 1 matrix, 2 cube, 3 LED
        /// camera, 4 multimeter, 5 calibrator. Entries 4 and 5 must hold at least three
        /// comma-separated parts.
        /// </summary>
        public ListBox device_ip;
        public ListBox device_status;

        //Prüfungsvariablen -------------------------------------------------
        public DateTime pruefzeitpunkt;
        public str_artikel artikelgewaehlt;   //Artikelinformationen

        //Ergebnisausgabe
        public bool cube_aktualisieren = true;      //Gibt an ob die Anzeige aktualisiert werden soll
        /// <summary>
        /// Together with cube_aktualisieren these are plain bools shared between threads, with no
        /// lock in the code shown.
        /// </summary>
        public bool cube_check_laeuft = false;    //Gibt an ob die CubeCheckRoutine aktiv arbeitet
        
        public bool ausgabe_Unterschrift = false;
        public bool ausgabe_Database = false;
        public bool ausgabe_File = false;
        public bool ausgabe_valdalio_db = false;
        public bool ausgabe_valdalio_db_enzel = false;
        public bool ausgabe_valdalio_db_laser = false;
        public bool ausgabe_valdalio_db_only_good = false;
        public string ausgabe_data_adress = "";
        public string ausgabe_data_port = "";
        public string ausgabe_data_user = "";
        public string ausgabe_data_pass = "";
        public string ausgabe_data_name = "";
        public string ausgabe_file_speicherort = "";
        public string ausgabe_file_name_FT = "";
        public string ausgabe_file_name_HFT = "";
        public bool ausgabe_file_vorhanden = false;
        public string ausgabe_mac_speicherort = "";
        /// <summary>
        /// Fixed at six slots; an index outside 0..5 throws IndexOutOfRangeException.
        /// </summary>
        string[] hash = new string[6];

        public string Valdalio_DB_server = "192.168.0.13";
        public string Valdalio_DB_Database = "mtsdb";
        public string Valdalio_DB_UID = "root";
        public string Valdalio_DB_PWD = "<db-password>";
        public string Valdalio_DB_pruefgeraet_nr = "10";
        public string Valdalio_DB_File_Pfad = @"C:\Users\pruefer\Documents\Fehler\";
        /// <summary>
        /// Replaced in the constructor by a new list holding "51", "52" and "53" in that order, so
        /// this initializer is overwritten.
        /// </summary>
        public List<string> Valdalio_DB_Proc_Station = new List<string>();

        public string modul_infos_VendorName;
        public string modul_infos_VendorText;
        public string modul_infos_ProductName;
        public string modul_infos_ProductID;
        public string modul_infos_ProductText;
        public string modul_infos_SerialNumber;
        public string modul_infos_HardwareRevision;
        public string modul_infos_FirmwareRevision;

        public string datei_upload = "";

        public bool mac_vergleich_mit_murr_db = false;
        public bool modul_data_upload = false;
        public bool modul_diagnosen_del = false;

        public int provider = 1;

        public string mqtt_broker = "";

        public List<string> lst_hft_ain_multi = new List<string>();
        public List<string> lst_hft_aout_multi = new List<string>();
        
        public List<string> list_ft_aout_multi   = new List<string>();
        public List<string> list_ft_aout_0_10    = new List<string>();
        public List<string> list_ft_aout_10_10   = new List<string>();
        public List<string> list_ft_aout_0_20    = new List<string>();
        public List<string> list_ft_aout_4_20    = new List<string>();
        public List<string> list_ft_ain_multi    = new List<string>();
        public List<string> list_ft_ain_0_10     = new List<string>();
        public List<string> list_ft_ain_10_10    = new List<string>();
        public List<string> list_ft_ain_0_20     = new List<string>();
        public List<string> list_ft_ain_4_20     = new List<string>();

        public List<string> list_ft_ain_multi_sw = new List<string>();
        public List<string> list_ft_ain_multi_SCIL = new List<string>();
        public List<string> list_ft_aout_multi_SCIL = new List<string>();
        public List<string> list_hft_ain_multi_sw = new List<string>();
        public List<string> list_hft_ain_multi_SCIL = new List<string>();
        public List<string> list_hft_aout_multi_SCIL = new List<string>();

        public List<string> list_hft_ain_rdt = new List<string>();
        public List<string> list_ft_ain_rdt = new List<string>();
        public List<string> list_hft_ain_th = new List<string>();
        public List<string> list_ft_ain_th = new List<string>();

        /// <summary>
        /// Starts at -1 before any module has been read.
        /// </summary>
        public int modul_typ = -1;
        public string modul_Serial = "";
        public string modul_MEProductionCode = "";
        public string modul_ME_Serial = "";
        public string _infos_Werk_MEProductionCode = "1";
        public string _infos_Halle_MEProductionCode = "1";

        public DateTime StartDateTime;

        /// <summary>
        /// Filled by init_debug_log_id, which Load calls before ignor_devices writes its first log
        /// lines.
        /// </summary>
        List<debug_log_id> lst_debug_log_id;

        //Zählervariablen
        int insgesamt = 0;
        int gut = 0;
        int schlecht = 0;

        /// <summary>
        /// Counters start at zero on each program start; nothing shown here restores them from
        /// disk.
        /// </summary>
        public int pruef_sec = 0;
        int teiler = 0;

        //Prüffunktionsvariablen
        public bool geprüft_ok = false;     // true -> Satzprüfung i.O., false ->Satzprüfung i.N.o.
        //Die folgende Variablen legen fest, welche Art der Prüfung ausgeführt werden soll
        public bool stop = false;               //Prüfung anhalten
        public bool start = false;              //Prüfung beginnen
        public bool abbrechen = false;          //Prüfung abgebrochen
        public bool pruefung_laeuft = false;    //gibt an ob das Prüffenster angezeigt wird
        /// <summary>
        /// Load forces this to true when version() returns "Debug".
        /// </summary>
        public bool ignore_error = false;       //wenn true zeige LED-Status an
        public bool hold_on = false;            //true -> warte nach Prüfung auf einen User-Input
        //Konfigurationsparamter
        public bool einheiten = false;  //einheiten in der auswertung anzeigen
        public int einheiten_komma_stellen = 0;    //stellen hinter dem Komma für die Anzeige
        public bool auftragsnummer = false;
        public bool auftragsnummer_auto = false;
        public bool artikelnummer = false;
        public bool artikelnummer_ignor_adapter = false;
        public bool artikelnummer_auto = false;
        public bool mengen_eingabe = false;
        public bool schichtfuehrer = false;
        public bool schichtfuehrer_add_only_bad = false;
        public bool sperre_pruefsystem_nach_fehler = false;
        public bool use_relais_for_ohm = false;
        public bool fix_lenght_modulinfos = false;

        public int Schichtfuehrer_serial_retry;
        public int Schichtfuehrer_max_err_auft;
        public string Schichtfuehrer_Passwort;
        public string Schichtfuehrer_Log_pfad;
        public string Schichtfuehrer_sicherung_pfad;
        public int sperre_pruefsystem_nach_fehler_anzahl;

        bool reset_usb_port = false;
        string reset_usb_port_name = "TMG";
        string reset_usb_user_name = "";
        string reset_usb_user_passwort = "";

        bool save_debug_log = false;
        string save_debug_log_pfad = "";
        string save_debug_log_filename = "";

        bool reabgleich_erlauben = false;
        public bool re_abgleich = false;

        bool firstrun = true;
        
        public bool HFT = false;
        public bool FT = false;
        /// <summary>
        /// The upper-part adapter is ignored by default and the lower-part adapter is not.
        /// </summary>
        public bool ignor_Adapter_UT = true;
        public bool ignor_Adapter_OT = false;

        public bool only_testmodus_test = false;
        public bool debug_mac = false;
        public bool reset_modul_abgleich = false;

        public bool debug_log_hold_scroll = false;

        /// <summary>
        /// The constructor allocates three entries, all false.
        /// </summary>
        private bool[] dummy_ok;

        /// <summary>
        /// init_geraete_klassen starts this executable only if File.Exists finds it; otherwise it
        /// shows the path in a message box and carries on.
        /// </summary>
        private string evtPfad = @"C:\Program Files\EVT\EyeVision_V3_2_018\bin\Runtime.exe";
        private Process proc_eyevision;
        /// <summary>
        /// Set to true whenever a process named "Runtime" is found. No code shown here sets it back
        /// to false.
        /// </summary>
        private bool EyeVision_prozess_läuft = false;

        public bool autoprf_aktiv = false;

        //Steuerelemente
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Designer controls created by InitializeComponent. The public ones can be reached through
        /// the form reference handed to frm_serial and frm_device_check.
        /// </summary>
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private GroupBox groupBox3;
        private Label label6;
        private Label lbl_anz_auftragsnummer;
        private Label lbl_anz_artikelnummer;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label lbl_anz_schlecht;
        private Label lbl_anz_gut;
        /// <summary>
        /// Load sets this to "-1" while lbl_menge gets "0".
        /// </summary>
        private Label lbl_ges;
        private ListView lst_gruppe;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Label lbl_pass;
        private Label lbl_fail;
        private ListView lst_pruefung;
        private ColumnHeader columnHeader3;
        private ColumnHeader columnHeader4;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem TSM_beenden;
        private ToolStripMenuItem prüfgeräteToolStripMenuItem;
        private ToolStripMenuItem TSM_Check;
        private ToolStripMenuItem benutzereingabeToolStripMenuItem;
        private ToolStripMenuItem TSM_auftrag;
        private ToolStripMenuItem prüfungToolStripMenuItem;
        private ToolStripMenuItem fehlerDruckenToolStripMenuItem;
        private ToolStripMenuItem TSM_Pruefgruppeausw;
        private ToolStripMenuItem extrasToolStripMenuItem;
        private ToolStripMenuItem serviceTicketToolStripMenuItem;
        private ToolStripMenuItem erfassenToolStripMenuItem;
        private ToolStripMenuItem bearbeitenToolStripMenuItem;
        private ToolStripMenuItem schließenToolStripMenuItem;
        public Label lbl_menge;
        public Label lbl_Auftragsnummer;
        public Label lbl_Artikelnummer;
        public Label lbl_serial;
        private System.Windows.Forms.Timer trm_input;
        private Label lbl_work;
        private Label label8;
        private ToolStripMenuItem tsm_geraet_ip;
        private ToolStripMenuItem ausgabePrüfberichtToolStripMenuItem;
        private Label lbl_ignore;
        private System.Windows.Forms.Timer trm_device;
        private ToolStripMenuItem TSM_info;
        private ToolStripMenuItem TSM_allconfig;
        private ToolStripMenuItem TSM_pruef_hold;
        private ToolStripMenuItem tsm_beiFehlerPrüfungFortsetzen;
        private Label lbl_einzel_schritt;
        private Label lbl_adapter;
        private ToolStripMenuItem datenbankToolStripMenuItem;
        /// <summary>
        /// These two lists and their labels become visible only in the Debug layout branch of Load.
        /// </summary>
        public ListBox lst_ok_nio;
        public ListBox lst_ok_nio_soll;
        private Label label9;
        private Label label10;
        private ToolStripMenuItem diagnoseAdminToolStripMenuItem;
        private ToolStripMenuItem checkCubeToolStripMenuItem;
        private ToolStripMenuItem setOutputToolStripMenuItem;
        private ToolStripMenuItem clearOutputToolStripMenuItem;
        public CheckBox chk_extra_info;
        public Label label7;
        public Label lbl_Schrank;
        private ToolStripMenuItem zusatzFunktionenToolStripMenuItem;
        private ToolStripMenuItem tsm_adapter_ut_ignor;
        private ToolStripMenuItem tsm_schrank_info_fenster;
        private ToolStripMenuItem tsm_edit_admin_paswd;
        private ToolStripMenuItem murrDBTestToolStripMenuItem;
        private ToolStripMenuItem murrDBInfoToolStripMenuItem;
        private ToolStripMenuItem toleranzenBearbeitenToolStripMenuItem;
        private ToolStripMenuItem tsm_toleranzenm;
        private ToolStripMenuItem murrDBMacToolStripMenuItem;
        private ToolStripMenuItem ZSM_edit_pruefkonstanten;
        private GroupBox groupBox4;
        private Button btn_exit;
        private ToolStripMenuItem dbcloseToolStripMenuItem;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel tss_lbl_update;
        private ToolStripMenuItem testInterneDBPostgresqlToolStripMenuItem;
        private ToolStripMenuItem TSM_DEBUG_INFOS;
        private ToolStripMenuItem debugMacToolStripMenuItem;
        private ToolStripMenuItem TSM_schichtfuehrer;
        private ToolStripMenuItem tsm_schicht_log;
        private ToolStripMenuItem tsm_schicht_clear_auftrag;
        public ListBox lst_debug;
        private CheckBox chk_reset_prüefling;
        private ToolStripMenuItem TSM_Reset_Abgleich;
        private GroupBox grp_debug;
        private Button btn_clear_debug;
        private Button btn_save_debug;
        private ToolStripMenuItem TSM_Reset_USB_PORT;
        private ToolStripMenuItem TSM_Abgleich_erzwingen;
        private ToolStripMenuItem TSM_edit_artikel;
        private ToolStripMenuItem testGeräteToolStripMenuItem;
        private ToolStripMenuItem autoAblaufToolStripMenuItem;
        private ToolStripMenuItem ignorAdapterCubeToolStripMenuItem;
        private ToolStripMenuItem lEDToolStripMenuItem;
        public ToolStripMenuItem TSM_IgnorLED;
        public ToolStripMenuItem TSM_manuelLED;
        
        public frm_pruefsystem()
        {
            // Must run first, because every designer control used below and in Load is created
            // here.
            InitializeComponent();

            // These three boxes are not added to Controls; they only hold device names, addresses
            // and states as item lists.
            device = new ListBox();
            device_ip = new ListBox();
            device_status = new ListBox();
            dummy_ok = new bool[3];

            //Formen initialisieren
            frm_serial serial = new frm_serial(this);
            frm_device_check geräte_check = new frm_device_check(this,false);

            Valdalio_DB_Proc_Station = new List<string>();
            Valdalio_DB_Proc_Station.Add("51");
            Valdalio_DB_Proc_Station.Add("52");
            Valdalio_DB_Proc_Station.Add("53");

            // The "u" format gives "yyyy-MM-dd HH:mm:ssZ". Colons become underscores and the space
            // is removed, so the result is "yyyy-MM-ddHH_mm_ssZ" and is valid as a file name.
            save_debug_log_filename = String.Format("{0:u}", DateTime.Now).Replace(":", "_").Replace(" ", "");
        }

        /// <summary>
        /// Startup order matters. Folder and log setup run before the try block, so their
        /// exceptions are not caught here. Each loader that returns false opens its editor, and a
        /// second pass decides whether the program can run at all.
        /// </summary>
        private void frm_pruefsystem_Load(object sender, EventArgs e)
        {
            // GetFolderPath returns an empty string when the folder is unavailable; only then does
            // the field default stay in use.
            String _homeDir = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); //aktuellen Pfad des WIN-Nutzers suchen
            if (_homeDir != "")
                config_dir = _homeDir + "\\Pruef_config_iolink\\"; //Zielpfad der Konfigurationsdateien

            lbl_menge.Text = "0";
            lbl_ges.Text = "-1";

            //Konfigurationsdatei & IP-Adresses lesen
            generate_config_dir();

            // Runs before the first add_debug_log call, which comes from ignor_devices.
            init_debug_log_id();

            // Reads marker files from config_dir, so it must come after the folder has been
            // resolved and created.
            ignor_devices();

            //Anlage starten
            try
            {
                //Zeiger Effekt
                this.Cursor = Cursors.WaitCursor;

                //Schrankinfo initialisieren
                hwd_schrank_info = new str_schrank();
                // Nine characters each, one per adapter bit.
                hwd_schrank_info.adapter_bin_OT = "000000000";
                hwd_schrank_info.adapter_bin_UT = "000000000";

                //Schrankgeräte initialisieren
                hwd_schrank_geraete = new str_geraete_schrank();

                check_passwd();

                // The lock state is read before the configuration; it is acted on only near the
                // end, if sperre_pruefsystem_nach_fehler is set.
                system_sperre = check_file_system_sperr();

                // When the general configuration cannot be loaded, the settings dialog opens right
                // away so the user can supply it. The same pattern follows for addresses, output
                // type and test constants.
                if (!lade_config_algemein())
                    TSM_allconfig_Click(sender, e);
                add_debug_log("Start Version: \t" + version());

                add_debug_log("Lade Konfig");
                
                // Device names are filled before addresses so both lists line up by position.
                fuelle_geraete_name();

                if (!fuelle_geraete_addressen())
                    tsm_geraet_ip_Click(sender, e);

                if (!get_ausgabe_art())
                    ausgabePrüfberichtToolStripMenuItem_Click(sender, e);

                if (!check_parameter())
                    ZSM_edit_pruefkonstanten_Click(sender, e);

                add_debug_log("Init Geräteklassen");

                // Needs device_ip filled by fuelle_geraete_addressen above, since it indexes items
                // 0 to 5.
                init_geraete_klassen();

                worker = new Thread(only_pruefung);

                //Progamm freigeben
                Application.DoEvents();
                this.Show();
                tsm_adapter_ut_ignor.Visible = true;


                add_debug_log("Checking Config");
                //Suche nach Prüftoleranz
                if (!check_Prueftoleranz())
                    tsm_toleranzenm_Click(sender, e);

                //Testroutine
                bool fehler = false;

                // Second pass: each check runs again after any editor dialog may have written its
                // file. A single remaining failure is enough to stop the program.
                if (!fuelle_geraete_addressen()) fehler = true;
                if (!lade_config_algemein()) fehler = true;
                if (!check_parameter()) fehler = true;
                if (!check_Prueftoleranz()) fehler = true;

                if (fehler)
                {
                    // Environment.Exit(0) ends the process at once, so nothing after this block
                    // runs when a configuration is missing.
                    MessageBox.Show("Konnte nicht alle Konfigurationen finden. Programm wird beendet!", "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    Close();
                    Environment.Exit(0);
                }

                add_debug_log("Init System");

                // Relies on the auftragsnummer, artikelnummer and mengen_eingabe flags set by
                // lade_config_algemein.
                Label_configuration();
                // label8 is shown as a busy notice at a fixed spot. DoEvents paints it before the
                // blocking verbinde_device call, and it is hidden again afterwards.
                label8.Location = new Point(208, 180);
                this.label8.Visible = true;
                Application.DoEvents();
                verbinde_device();
                this.Cursor = Cursors.Default;
                this.label8.Visible = false;


                // Debug layout: the second Width assignment wins, so the window ends at 1364
                // pixels wide before groupBox4 is resized and placed.
                if (version() == "Debug")
                {
                    Width = 1141;

                    Width = 1364;

                    groupBox4.Width = 1348;
                    groupBox4.Height = 596;

                    int x = Width - groupBox4.Width;
                    // groupBox4 is anchored to the lower right corner; for example, with Width
                    // 1364 and group width 1348, x is 16. Its bottom sits on the status strip.
                    int y = ClientSize.Height - statusStrip1.Height - groupBox4.Height;
                    groupBox4.Location = new Point(x, y);

                    lst_ok_nio.Visible = true;
                    lst_ok_nio_soll.Visible = true;
                    label10.Visible = true;
                    label9.Visible = true;
                    label7.Visible = true;
                    lbl_adapter.Visible = true;
                    lbl_Schrank.Visible = true;

                    // In Debug, errors are ignored, LED checks are ignored and the extra
                    // diagnostics menu is shown.
                    ignore_error = true;
                    chk_extra_info.Visible = true;
                    diagnoseAdminToolStripMenuItem.Visible = true;

                    debug_infos = true;

                    TSM_DEBUG_INFOS.Checked = true;
                    add_debug_log("Schalte Debug-Modus ein");

                    TSM_IgnorLED.Checked = true;
                }
                
                add_debug_log("Passe Fenster an Bildschirm an");
                //Fenster skalieren
                Thread.Sleep(1000);
                // Each Sleep blocks the UI thread for one second, so this step freezes the window
                // for about two seconds.
                WindowState = FormWindowState.Maximized;
                Thread.Sleep(1000);
                WindowState = FormWindowState.Maximized;

                // If the lock applies and system_sperr_check returns true, Load returns before
                // init_auftrag, so no order is started.
                if (sperre_pruefsystem_nach_fehler)
                    if (system_sperr_check()) return;

                add_debug_log("Init-Auftrag");
                init_auftrag(false);
            }
            catch (System.InvalidCastException ex)
            {
                // Only an InvalidCastException is caught here; any other exception from the steps
                // above leaves Load. Two boxes show a general note and then the exception text
                // before the form closes.
                MessageBox.Show("Hauptsystemfehler! Bitte überprüfen Sie die Konfigurationen.\nProgramm wird beendet!", "Sytem- oder Konfigfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                MessageBox.Show(ex.Message, "Sytem- oder Konfigfehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }
        /// <summary>
        /// Only the existence of each marker file counts; its content is never read. A found file
        /// checks the menu item, for example config_dir + "LED_ignor.txt" checks TSM_IgnorLED. A
        /// missing file leaves the item unchanged and is not unchecked.
        /// </summary>
        private void ignor_devices()
        {
            // Ignore ADapter Cube
            string datei = config_dir + "ignor_Adapter" + ".txt";
            add_debug_log("ignor_devices() \t Pfad:" + datei);
            if (File.Exists(datei))
            {
                this.ignorAdapterCubeToolStripMenuItem.Checked = true;
                add_debug_log("ignor_devices() \t Status: True");
            }
            else
                add_debug_log("ignor_devices() \t Status: False");

            // Ignore LED
            datei = config_dir + "LED_ignor" + ".txt";
            add_debug_log("ignor_devices() \t Pfad:" + datei);
            if (File.Exists(datei))
            {
                this.TSM_IgnorLED.Checked = true;
                add_debug_log("ignor_devices() \t Ignoriere LED-Prüfung Status: True");
            }
            else
                add_debug_log("ignor_devices() \t Ignoriere LED-Prüfung Status: False");

            // Manuel LED
            datei = config_dir + "LED_manuell" + ".txt";
            add_debug_log("ignor_devices() \t Pfad:" + datei);
            if (File.Exists(datei))
            {
                this.TSM_manuelLED.Checked = true;
                add_debug_log("ignor_devices() \t Manuelle LED-Prüfung Status: True");
            }
            else
                add_debug_log("ignor_devices() \t Manuelle LED-Prüfung Status: False");
        }
        /// <summary>
        /// Initialisiert die Objekte in der frm_geräteklasse
        /// </summary>
        private bool init_geraete_klassen()
        {
            // Returns true only when every driver object was built and the calibrator answered
            // GetVersion. Any exception shows one message box and returns false, and objects built
            // before the failure stay assigned.
            try
            {
                //Eyevision starten
                foreach (Process proc in Process.GetProcesses())
                {
                    // The log call sits inside the loop, so this line is written once for each
                    // running process.
                    add_debug_log("Suche EyeVision Prozess Runtime");
                    // Any process whose name is exactly "Runtime" counts, whatever executable it
                    // comes from.
                    if (proc.ProcessName == "Runtime") {
                        EyeVision_prozess_läuft = true;
                        add_debug_log("Gefunden, Runtime läuft");
                    }
                }

                // A fresh Process object is created even when the runtime is already running and
                // nothing is started.
                proc_eyevision = new Process();

                if (!EyeVision_prozess_läuft) {
                    add_debug_log("EyeVision Prozess Runtime starten");
                    if (File.Exists(evtPfad))
                    {
                        proc_eyevision.EnableRaisingEvents = false;
                        proc_eyevision.StartInfo.FileName = evtPfad;
                        // CreateNoWindow only takes effect when UseShellExecute is false.
                        proc_eyevision.StartInfo.UseShellExecute = false;
                        // Run process without shell.
                        proc_eyevision.StartInfo.CreateNoWindow = true;
                        // Do not create a window for process.
                        proc_eyevision.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        // Hide the window.
                        proc_eyevision.Start();
                        // After a fixed two-second wait the process list is scanned again. If
                        // "Runtime" still does not appear, the flag stays false and no message is
                        // shown.
                        Thread.Sleep(2000);

                        foreach (Process proc in Process.GetProcesses())
                        {
                            // DoEvents plus a 10 ms pause per process keeps the window responsive.
                            // With 200 processes the scan takes about two seconds.
                            Application.DoEvents();
                            Thread.Sleep(10);
                            if (proc.ProcessName == "Runtime") {
                                EyeVision_prozess_läuft = true;
                                add_debug_log("Prüfe Runtime: Runtime läuft");
                            }
                        }
                    }
                    else
                        MessageBox.Show("Konnte Runtime nicht finden: " + "\n" + evtPfad);
                }
             
                //Geräteklassen initialisieren
                //IP Adresse Multimatrix - Port 1024 - verhindert gleichzeitigen Zugriff
                hwd_schrank_geraete.dev_matrix = new LXI_Matrix(device_ip.Items[1].ToString(), 1024);
                //IP Adresse CUBE - Port 80
                hwd_schrank_geraete.dev_cube = new murr_cube_20(device_ip.Items[2].ToString(), 80);
                //IP Adresse EyeVision
                hwd_schrank_geraete.dev_led = new EyeVisionDLL.eyeVisionDLL(device_ip.Items[3].ToString(), 8888);
                //IP Adresse Netzteil
                string[] par_netzteil = new string[] { "ttipl303", device_ip.Items[0].ToString(), "9221" };
                // The factory takes a string array: a fixed driver key, the address from item 0,
                // and port "9221".
                hwd_schrank_geraete.dev_netzteil = cls_Netzteil.Create(par_netzteil);
                //IP Adresse Multimeter
                string[] multimeter = device_ip.Items[4].ToString().Split(',');
                // Item 4 is split on commas, and the first three parts follow the fixed driver
                // key. For example, "x,y,z" gives { key, "x", "y", "z" }. With fewer than three
                // parts an IndexOutOfRangeException goes to the catch below. The calibrator entry
                // at item 5 follows the same rule.
                string[] par_multimeter = new string[] { "keithley2000", multimeter[0], multimeter[1], multimeter[2] };
                hwd_schrank_geraete.dev_multimerter = cls_Multimeter.Create(par_multimeter);
                //IP Adresse Kalibrator
                string[] kalibrator = device_ip.Items[5].ToString().Split(',');
                string[] par_kalibrator = new string[] { "martel3001", kalibrator[0], kalibrator[1], kalibrator[2] };
                hwd_schrank_geraete.dev_kalibrator = cls_kalibrator.Create(par_kalibrator);
                // The first call that talks to a built device; a failing answer ends here in the
                // catch.
                add_debug_log("init_geraete_klassen() Version: \t" + hwd_schrank_geraete.dev_kalibrator.GetVersion());
                //IP Adresse IO-Link
                hwd_schrank_geraete.dev_IOlink = new cls_IOLink();
                return true;
            }
            catch (Exception ex)
            {
                //Fehlerbehandlung bei Socketfehlern
                MessageBox.Show("Kann Geräte nicht initialisieren. Konfiguration prüfen, " + "\n" + ex.Message, "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Also reached when device_ip holds fewer than six items, since Items[n] then
                // throws ArgumentOutOfRangeException.
                return false;
            }
        }

        public bool check_ip_adres(string adresse)
        {
            //Prüft ob die IP gültig ist
            string pattern = @"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b";
            // Falls gültig returniere True, sonst False
            return Regex.IsMatch(adresse, pattern);
        }

        /// <summary>
        /// Bereitet die Groupboxen auf
        /// </summary>
        private void Label_configuration()
        {
            /// <summary>
            /// Zeigt Labels an, welche angezeigt werden sollen
            /// </summary>

            if (auftragsnummer == true)
            {
                // Order number labels follow auftragsnummer alone, and quantity labels follow
                // mengen_eingabe alone.
                lbl_anz_auftragsnummer.Visible = true;
                lbl_Auftragsnummer.Visible = true;
            }
            else
            {
                lbl_anz_auftragsnummer.Visible = false;
                lbl_Auftragsnummer.Visible = false;
            }

            if (mengen_eingabe == true)
            {
                label6.Visible = true;
                lbl_menge.Visible = true;
            }
            else
            {
                label6.Visible = false;
                lbl_menge.Visible = false;
            }
            // groupBox1 is hidden only when all three flags are false, and then groupBox2 moves
            // left to x 130. artikelnummer affects only this check, not any label visibility here.
            if (auftragsnummer == false && artikelnummer == false && mengen_eingabe == false)
            {
                groupBox1.Visible = false;
                groupBox2.Location = new Point(130, 19);
            }
            else
            {
                groupBox1.Visible = true;
                groupBox2.Location = new Point(356, 19);
            }
        }
        /// <summary>
        /// Erstellt den Arbeitsorder gbp_conf_dir falls nicht vorhanden
        /// </summary>
        public void generate_config_dir()
        {
            // CreateDirectory also succeeds when the folder already exists. Failures such as
            // missing rights throw an exception instead. Load calls this before its try block, so
            // such an exception is not caught there.
            DirectoryInfo dir = Directory.CreateDirectory(config_dir);
            if (!dir.Exists)
            {
                // Closing here does not stop Load, which keeps running its remaining steps after
                // this method returns.
                MessageBox.Show("Konfigverzeichnis konnte nicht erstellt werden!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
            }
        }
    }
}
