/*
 * Runs the test sequence for a module over IO-Link. Each public pruefgruppe_ method shows a yellow
 * row, checks instrument status, runs private pruefung_ steps and shows the outcome in that row.
 * Steps drive the supply, switching matrix, calibrator and relays, read the module over IO-Link or
 * the LED tester, and pass readings to prf_allg by index; the tolerance entry's Item4 sets each
 * wait in milliseconds. Matrix and supply settings outlive a step: einzelschritt true resets them
 * first, false builds on the previous step. Calibration writes gain and offset words to 0x63 and
 * 0x66 and commits them with 0xA5 to 0x61.
 */
namespace Pruefsystem
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Reflection;

    using System.Net.Sockets;
    using System.Threading;
    using Pruefsystem.Editoren;
    using Pruefsystem.Global;


    using DeviceLib;


    // Neue
    using IO_Adapter;
    using System.Drawing;

    /// <summary>
    /// Holds the instruments, the shared test helper prf_allg and the chosen article for one
    /// station. Every step runs synchronously and blocks with Thread.Sleep or prf_allg.warten, so a
    /// call returns only after its whole hardware sequence has finished.
    /// </summary>
    class Pruefablauf_th
    {
        /// <summary>
        /// Main window: target of the debug log, source of operator flags such as ignore_error, FT,
        /// HFT, use_relais_for_ohm and the LED-skip menu item, and receiver of the identification
        /// texts read in get_modul_diag.
        /// </summary>
        private frm_pruefsystem Hauptfenster;
        private pruefungen_allg prf_allg;
        /// <summary>
        /// Instrument set used throughout: supply dev_netzteil with channels 0 and 1, switching
        /// matrix, calibrator, IO-Link master and the LED tester dev_led.
        /// </summary>
        private str_geraete_schrank gerate;
        /// <summary>
        /// Created in the constructor and bound to the IO-Link master in pruef_init; afterwards it
        /// is asked only whether the module is unlocked.
        /// </summary>
        private cls_ValdalioIOLinkDevice ioLinkdevice;
        /// <summary>
        /// Chosen article; its modul_type decides whether schreibe_moduldaten writes the data set
        /// and whether get_modul_diag applies the MULT name check.
        /// </summary>
        private Editoren.artikel.str_artikel artikel_gewaehlt;

        /// <summary>
        /// All references are stored before pruef_init runs, because pruef_init uses gerate,
        /// Hauptfenster and ioLinkdevice. The bool that pruef_init returns is discarded here, so an
        /// init failure shows only as log entry and message box.
        /// </summary>
        public Pruefablauf_th(frm_pruefsystem Hauptfenster, pruefungen_allg prf_allg, str_geraete_schrank gerate, Editoren.artikel.str_artikel artikel_gewaehlt)
        {
            this.prf_allg = prf_allg;
            this.gerate = gerate;
            ioLinkdevice = new cls_ValdalioIOLinkDevice();
            this.Hauptfenster = Hauptfenster;
            this.artikel_gewaehlt = artikel_gewaehlt;

            Hauptfenster.add_debug_log("Pruefablauf_std_in_out INIT");

            pruef_init();
        }

        /// <summary>
        /// Keeps the local article and prf_allg on the same module type; schreibe_moduldaten and
        /// get_modul_diag read the local copy, so both must change together.
        /// </summary>
        public void set_modultype(int modultyp)
        {
            Hauptfenster.add_debug_log("Stelle Modultype um: " + modultyp.ToString());
            artikel_gewaehlt.modul_type = modultyp;
            prf_allg.set_modultype(modultyp);
        }




        /* Standardprüfung* */

        /* Pruefgruppe: Versorgung*/
        public bool pruefgruppe_Versorgung()
        {
            // Row pattern shared by every pruefgruppe_ method: one ListViewItem is added in yellow
            // as Bearbeitung while the steps run, then removed, its subitems cleared, text and
            // state set again and added back, so each group ends as a single row.
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = "Versorgung";     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            // Instrument status is checked before any switching; when it reports false no step
            // runs and the row ends as Gerätefehler.
            if (Hauptfenster.aktu_geraete_status(true))
            {
                // Order matters: the normal-current step always resets supply and matrix itself,
                // and the under-voltage step, called with false, skips its own reset and reuses
                // that wiring. && stops at the first failing step, so no second measurement is
                // taken after a failure.
                if (pruefung_0_1_0_Stromaufnahme_norm() && pruefung_0_0_0_Stromaufnahme_unter(false))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Versorgung";
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Versorgung";
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = "Versorgung";
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }


        /// <summary>
        /// Runs factory-mode open, the LED states and factory-mode close in that order; because
        /// &amp;&amp; short-circuits, close is not attempted when open or the LED check fails.
        /// </summary>
        public bool pruefgruppe_LED()
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = "LED";     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_5_0_0_Factory_open(false) && pruefung_5_1_x_Leds(false) && pruefung_5_2_0_Factory_close(false))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "LED";
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "LED";
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = "LED";
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }

        /// <summary>
        /// Writes the module data set through schreibe_moduldaten; title is only the row label, and
        /// einzelschritt true makes the step switch the supply off and reset the matrix before
        /// wiring.
        /// </summary>
        public bool pruefgruppe_Praegung(string title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = title;     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (schreibe_moduldaten(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = title;
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }

        /// <summary>
        /// Temperature group: the step records three readings and reports failure if any one of
        /// them failed.
        /// </summary>
        public bool pruefgruppe_Temperatur(string title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = title;     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_4_0_0_Temperaturmessung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = title;
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }

        /// <summary>
        /// Supply-monitor group: delegates to pruefung_6_0_0_Spannungsüberwachung with the same row
        /// handling as the other groups.
        /// </summary>
        public bool pruefgruppe_Spannungsüberwachung(string title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = title;     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_6_0_0_Spannungsüberwachung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = title;
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }


        /// <summary>
        /// The bootloader step returns true at once while the LED-skip menu item is checked, so
        /// this row then shows abgeschlossen without any reading.
        /// </summary>
        public bool pruefgruppe_Bootloader(string title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = title;     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_7_0_0_Bootloader(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = title;
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }

        /// <summary>
        /// Calibration group: runs the two-point calibration that computes gain and offset words
        /// and stores them in the module.
        /// </summary>
        public bool pruefgruppe_Kalibrierung(string title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = title;     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_8_0_0_Kalibrierung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = title;
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }

        /// <summary>
        /// Calibration check group: measures fixed reference points after calibration and records
        /// each deviation.
        /// </summary>
        public bool pruefgruppe_Check_Kalibrierung(string title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = title;     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_9_0_0_Check_Kalibrierung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = title;
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = title;
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }

        /// <summary>
        /// Writes module data without opening factory mode, through
        /// prf_allg.write_moduldata_SpecificTag.
        /// </summary>
        public bool pruefgruppe_data_ohne_factory_mode(bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = "Daten ohne Factorymode";     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (schreibe_moduldaten_ohne_Factory(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Daten ohne Factorymode";
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Daten ohne Factorymode";
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = "Daten ohne Factorymode";
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }








        /// <summary>
        /// Module diagnosis group: reads the identification objects and checks the product name;
        /// get_modul_diag may itself rewrite module data on the way.
        /// </summary>
        public bool pruefgruppe_modul_diag()
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = "Modul Diagnose";     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (get_modul_diag())
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Modul Diagnose";
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Modul Diagnose";
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = "Modul Diagnose";
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }


        /// <summary>
        /// Calls prf_allg.werkseinstellungen directly instead of a local step, so no supply or
        /// matrix setup happens here beyond what earlier steps left in place.
        /// </summary>
        public bool pruefgruppe_modul_reset()
        {
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
            lvItem.Text = "Modul Werkseinstellungen";     // A sub item has been added
            lvItem.SubItems.Add("Bearbeitung");
            lvItem.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(lvItem);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (prf_allg.werkseinstellungen())
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Modul Werkseinstellungen";
                    lvItem.SubItems.Add("abgeschlossen");
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(lvItem);

                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(lvItem);
                    lvItem.SubItems.Clear();
                    lvItem.Text = "Modul Werkseinstellungen";
                    lvItem.SubItems.Add("Fehler");
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(lvItem);

                    return false;
                }
            }
            else
            {

                prf_allg.pruefgruppe_remove(lvItem);
                lvItem.SubItems.Clear();
                lvItem.Text = "Modul Werkseinstellungen";
                lvItem.SubItems.Add("Gerätefehler");
                lvItem.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(lvItem);

                return false;
            }
        }















        /// <summary>
        /// Prüfprogramm initialisieren.
        /// </summary>
        /// <returns></returns>
        public bool pruef_init()
        { 
            // Resets supply and matrix, reconnects the IO-Link master and binds ioLinkdevice to
            // it. Only a failure of the supply or matrix reset reaches the outer catch; IO-Link
            // errors are swallowed by the inner blocks, so the method can return true without a
            // working IO-Link connection.
            try
            {
                Hauptfenster.add_debug_log("Pruefsystem pruef_init");
                Hauptfenster.add_debug_log("pruef_init: Netzteile Reset");
                this.gerate.dev_netzteil.Reset();

                Hauptfenster.add_debug_log("pruef_init: matrix Reset");
                gerate.dev_matrix.Reset();

                Hauptfenster.add_debug_log("pruef_init: IOLink Master Reset");
                // The master is disconnected, given one second and connected again; any exception
                // is discarded so init continues with the device binding.
                try
                {
                    gerate.dev_IOlink.Disconnect();
                    Thread.Sleep(1000);
                    gerate.dev_IOlink.Connect();
                }
                catch
                {
                    
                }

                // ioLinkdevice.Init is attempted even if the reconnect above threw, and its own
                // exception is discarded too.
                try
                {
                    Hauptfenster.add_debug_log("pruef_init: ioLinkdevice Init");
                    ioLinkdevice.Init(this.gerate.dev_IOlink);
                }
                catch { }

                
                Hauptfenster.add_debug_log("pruef_init: OK!");
                return true;
            }
            catch (Exception e)
            {
                // On failure prf_allg is reset before the modal message box, which blocks this
                // thread until the operator confirms.
                prf_allg.pruefung_reset();
                Hauptfenster.add_debug_log("Fehler in Funktion: pruef_init Meldung: \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: pruef_init Meldung: \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        /// <summary>
        /// Closes columns 126 and 187 on rail 1, joining supply minus to IO-Link master minus as
        /// the log text states; set false opens the same two points.
        /// </summary>
        private void set_power_master_ground(int y1, bool set)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(-),126 mit IOMaster(-),187 ");
            gerate.dev_matrix.Set_Corsspoint(   1,         126,   set); 
            gerate.dev_matrix.Set_Corsspoint(   1,         187,   set);
        }

        /// <summary>
        /// Joins supply plus (125) to module input pin 1 (190) on rail y1; every caller in this
        /// file passes rail 2.
        /// </summary>
        private void set_power_master_pruefling_plus( int y1, bool set)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 ");
            gerate.dev_matrix.Set_Corsspoint(y1, 125, set);
            gerate.dev_matrix.Set_Corsspoint(y1, 190, set);
        }

        /// <summary>
        /// Connects supply minus to master minus on rail y_gnd and supply plus to master plus (186)
        /// on rail y_vcc. The supply-monitor test passes 1 and 2, so rail 1 then carries the same
        /// connection set_power_master_ground makes.
        /// </summary>
        private void set_ext_power_master(int y_gnd, int y_vcc, bool set)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(-),126 mit IOMaster(-),187 über Schine: " + y_gnd.ToString());
            gerate.dev_matrix.Set_Corsspoint(   y_gnd, 126,   set);
            gerate.dev_matrix.Set_Corsspoint(   y_gnd, 187,   set);

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(+),125 mit IOMaster(+),186 über Schine: " + y_vcc.ToString());
            gerate.dev_matrix.Set_Corsspoint(   y_vcc, 125,   set);
            gerate.dev_matrix.Set_Corsspoint(   y_vcc, 186,   set);
        }

        /// <summary>
        /// Puts the multimeter voltage inputs on module output pins: rail 5 joins 24, 122 and 61,
        /// rail 6 joins 23, 123 and 63. Columns 61 and 63 are switched along but not named in the
        /// log text.
        /// </summary>
        private void set_messe_spannung(bool set)
        {
            /*Schalten Multimeter zur Spannungsmessung*/
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Multimert(V+),122 auf  Pruefling(OutPin4),24");
            gerate.dev_matrix.Set_Corsspoint(5, 24,    set);
            gerate.dev_matrix.Set_Corsspoint(5, 122,   set);
            gerate.dev_matrix.Set_Corsspoint(5, 61,    set);

            Hauptfenster.add_debug_log("Verbinde Multimert(V-),123 auf  Pruefling(OutPin3),23");
            gerate.dev_matrix.Set_Corsspoint(6, 23,    set);
            gerate.dev_matrix.Set_Corsspoint(6, 123,   set);
            gerate.dev_matrix.Set_Corsspoint(6, 63,    set);
        }

        /// <summary>
        /// Current path: rail 5 joins module pin 24 to 62, rail 6 joins 64 to multimeter I+ (121),
        /// so by the log text the R500 element lies between 62 and 64; rail 7 joins pin 23 to I−
        /// (124).
        /// </summary>
        private void set_messe_strom(bool set)
        {
            /*Schalten Multimeter zur Stromessung*/
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Multimert(I+),121 auf  Pruefling(OutPin4),24 und dazwischen R500,62,64");
            gerate.dev_matrix.Set_Corsspoint(5, 24,    set);
            gerate.dev_matrix.Set_Corsspoint(5, 62,    set);
            gerate.dev_matrix.Set_Corsspoint(6, 64,    set);
            gerate.dev_matrix.Set_Corsspoint(6, 121,   set);

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Multimert(I-),124 auf  Pruefling(OutPin3),23");
            gerate.dev_matrix.Set_Corsspoint(7, 23,    set);
            gerate.dev_matrix.Set_Corsspoint(7, 124,   set);
        }

        /// <summary>
        /// Routes the calibrator voltage output to module pins 22 and 24. The output is disabled
        /// and both polarity patterns opened first, so the pins are never tied in both directions
        /// at once; callers set the level and call setOutputEnable afterwards. With set false
        /// everything simply stays open.
        /// </summary>
        private void set_speise_spannung(bool set, bool verpolt)
        {
            gerate.dev_kalibrator.setOutputDisable();
            Thread.Sleep(100);
            gerate.dev_matrix.Set_Corsspoint(5, 130, false);
            gerate.dev_matrix.Set_Corsspoint(5, 24, false);
            gerate.dev_matrix.Set_Corsspoint(6, 131, false);
            gerate.dev_matrix.Set_Corsspoint(6, 22, false);

            gerate.dev_matrix.Set_Corsspoint(5, 130, false);
            gerate.dev_matrix.Set_Corsspoint(5, 22, false);
            gerate.dev_matrix.Set_Corsspoint(6, 131, false);
            gerate.dev_matrix.Set_Corsspoint(6, 24, false);


            // verpolt swaps the pins, U+ to pin 24 and U− to pin 22. The calibration steps pair it
            // with a setpoint divided by −1000, and the normal wiring with a setpoint divided by
            // +1000.
            if (verpolt)
            {
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(U+),130 auf  Pruefling (Pin4),24");
                gerate.dev_matrix.Set_Corsspoint(5, 130,    set);
                gerate.dev_matrix.Set_Corsspoint(5, 24,     set);
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(U-),131 auf  Pruefling (Pin2),22");
                gerate.dev_matrix.Set_Corsspoint(6, 131,    set);
                gerate.dev_matrix.Set_Corsspoint(6, 22,     set);
            }
            else
            {
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(U+),130 auf  Pruefling (Pin2),22");
                gerate.dev_matrix.Set_Corsspoint(5, 130,    set);
                gerate.dev_matrix.Set_Corsspoint(5, 22,     set);

                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(U-),131 auf  Pruefling (Pin4),24");
                gerate.dev_matrix.Set_Corsspoint(6, 131,    set);
                gerate.dev_matrix.Set_Corsspoint(6, 24,     set);
            }
           
        }

        /// <summary>
        /// Routes the calibrator resistance terminals to pin 21 on rail 5 and pin 23 on rail 6. The
        /// calibrator output is disabled here even when connecting, so callers enable it after
        /// choosing the resistance; releasing also drops all three resistor relays first.
        /// </summary>
        private void set_speise_ohm(bool set)
        {
            if (set == false)
            {
                prf_allg.set_relais_100Ohm(false);   //Alles Relais sicherheits aus
                prf_allg.set_relais_120Ohm(false);   //Alles Relais sicherheits aus
                prf_allg.set_relais_1300Ohm(false);  //Alles Relais sicherheits aus
            }

            gerate.dev_kalibrator.setOutputDisable();       //AUS      sicherheits aus
            Thread.Sleep(100);

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(R+),136 auf  Pruefling (Pin1),21");
            gerate.dev_matrix.Set_Corsspoint(5, 136,   set);
            gerate.dev_matrix.Set_Corsspoint(5, 21,    set);
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(R-),137 auf  Pruefling (Pin3),23");
            gerate.dev_matrix.Set_Corsspoint(6, 137,   set);
            gerate.dev_matrix.Set_Corsspoint(6, 23,    set);
        }


        /// <summary>
        /// Writes two correction blocks and commits them: logs the unlock state and the current
        /// 0x65 and 0x62 contents, writes the new bytes, waits the tolerance time of pruefindex,
        /// sends 0xA5 to 0x61 and restarts the device. Any exception before the restart returns
        /// false; the 2.5 s wait and reset follow only success.
        /// </summary>
        private bool Io_link_speichern_abgleich(int pruefindex, byte[] daten_0x65, byte[] daten_0x62, int index_x65, int index_x62)
        {
            try
            {
                bool entsperrt = ioLinkdevice.istEntriegelt(gerate.dev_IOlink);

                Hauptfenster.add_debug_log("Faktorymodus: " + entsperrt.ToString());
                Hauptfenster.add_debug_log("Lese Alte werte");

                // One buffer serves both reads and is passed by ref, so the second read replaces
                // what the first one logged.
                byte[] alte_werte = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x65, 0, ref alte_werte);
                Hauptfenster.add_debug_log("Alte werte: " + BitConverter.ToString(alte_werte));

                gerate.dev_IOlink.ReadDeviceData(0x62, 0, ref alte_werte);
                Hauptfenster.add_debug_log("Alte werte: " + BitConverter.ToString(alte_werte));


                // Array.Reverse changes the caller's arrays in place; afterwards daten_0x65 and
                // daten_0x62 hold the reversed order, so a second call with the same arrays would
                // send the original order.
                Array.Reverse(daten_0x65);
                gerate.dev_IOlink.WriteDeviceData(0x65, index_x65, daten_0x65);

                Array.Reverse(daten_0x62);
                gerate.dev_IOlink.WriteDeviceData(0x62, index_x62, daten_0x62);


                Hauptfenster.add_debug_log("Speichern");
                Thread.Sleep(prf_allg.get_toleranz(pruefindex).Item4);

                // 0xA5 to index 0x61 is the same commit value the other store paths in this file
                // send after their writes.
                byte[] speichern = {0xA5};
                gerate.dev_IOlink.WriteDeviceData(0x61, 0, speichern);

                Hauptfenster.add_debug_log("Neustarten.....");
            }
            catch
            {
                return false;
            }

            // Runs outside the try, so an exception from the wait or the reset reaches the caller
            // instead of becoming false.
            prf_allg.warten(2500, " bis Speicherung durchgeführt ist.");
            prf_allg.reset_device(true, false, false);
            Hauptfenster.add_debug_log(".....Neustarten Fertig");

            return true;
        }

        /// <summary>
        /// Reads the first two bytes as a big-endian signed 16-bit value widened to int; further
        /// bytes are ignored and fewer than two throw IndexOutOfRangeException. Example: {0xFF,
        /// 0x38} gives −1, shifted −256, OR 0x38 = −200.
        /// </summary>
        public static int IntFromArray(byte[] value)
        {
            // The sbyte cast sign-extends a high byte of 0x80 or more; the shift leaves the low
            // eight bits zero, which lets the OR insert value[1] unchanged.
            int number = (sbyte)value[0];  // A signed byte -> all bits of hi are set
            number <<= 8;       // Shift hi byte 8 bits to the left
            number |= value[1];
            return number;
        }

        // S7 Interne umrechnung      10V -> 27648
        /*NUR intern*/
        public static double get_AnalogFromS7_U_Bi(int value) //Versorgungsspannung RAW -> Volatge
        {
            // 2764.8 counts per volt: 13824 gives 5.0 V and −27648 gives −10.0 V; the double
            // divisor keeps the division in floating point.
            return value / 2764.8;
        }

        public static double get_AnalogFromS7_U_Bi(byte[] value)//Versorgungsspannung RAW -> Volatge
        {
            return get_AnalogFromS7_U_Bi(IntFromArray(value));
        }

        public static int get_S7FromAnalog_U_Bi(double value)//Versorgungsspannung Volatge -> RAW
        {
            // Inverse that truncates toward zero: 5.0004 V gives 13825.1, stored as 13825, and
            // −5.0004 V gives −13825.
            return (int)(value * 2764.8d);
        }


        public static double get_AnalogFromS7_U_Uni(int value) //Versorgungsspannung RAW -> Volatge
        {
            // 2730.58333 counts per volt: 27306 counts give about 10.0 V. get_AnalogFrom_RAW_U
            // uses the same scale with one more decimal place.
            return value / 2730.58333;
        }

        public static double get_AnalogFromS7_U_Uni(byte[] value)//Versorgungsspannung RAW -> Volatge
        {
            return get_AnalogFromS7_U_Uni(IntFromArray(value));
        }

        private static int get_S7FromAnalog_U_Uni(double value)//Versorgungsspannung Volatge -> RAW
        {
            return (int)(value * 2730.58333d);
        }
        public static double get_AnalogFromS7_I_full(int value)
        {
            // 1382.4 counts per unit: 27648 maps to 20.0 and 13824 to 10.0.
            return value / 1382.4;
        }

        public static double get_AnalogFromS7_I_full(byte[] value)
        {
            return get_AnalogFromS7_I_full(IntFromArray(value));
        }

        private static int get_S7FromAnalog_I_full(double value)
        {
            // Truncating inverse: 20.0 gives 27648, while 4.0 gives 5529.6, stored as 5529.
            return (int)(value * 1382.4d);
        }

        public static double get_AnalogFrom_RAW_I(int value)
        {

            // 1266.9906666 counts per unit: 12670 counts give about 10.0.
            return value / 1266.9906666d;
        }

        public static double get_AnalogFrom_RAW_I(byte[] value)
        {
            return get_AnalogFrom_RAW_I(IntFromArray(value));
        }

        private static int get_RAW_FromAnalog_I(double value)
        {
            return (int)(value * 1266.9906666d);
        }

        public static double get_AnalogFromS7_I_hi(int value)
        {
            // Offset scale: 0 counts map to 4.0 and 27648 to 27648 / 1728 + 4 = 20.0; negative
            // counts fall below 4.0.
            return value / 1728d + 4.0;
        }

        public static double get_AnalogFromS7_I_hi(byte[] value)
        {
            return get_AnalogFromS7_I_hi(IntFromArray(value));
        }

        private static int get_S7FromAnalog_I_hi(double value)
        {
            // Removes the 4.0 offset before scaling: 12.0 gives 8 × 1728 = 13824.
            return (int)((value - 4d) * 1728d);
        }

        public static double get_AnalogFrom_RAW_U(int value) //Versorgungsspannung RAW -> Volatge
        {
            // Same curve as get_AnalogFromS7_U_Uni within the rounding of the extra digit.
            return value / 2730.583333d;
        }

        public static double get_AnalogFrom_RAW_U(byte[] value)//Versorgungsspannung RAW -> Volatge
        {
            return get_AnalogFrom_RAW_U(IntFromArray(value));
        }

        public static int get_RAWFromAnalog_U(double value)//Versorgungsspannung Volatge -> RAW
        {
            return (int)(value *2730.583333d);
        }

        /*NUR IO-Link*/
        private int read_prozessdaten_value()
        {
            // Passes an empty buffer by ref so ProcessData supplies the process-data array; the
            // result is its first two bytes as signed big-endian.
            byte[] input = new byte[0];
            Hauptfenster.add_debug_log("Lese Prozessdaten");
            gerate.dev_IOlink.ProcessData(null, ref input);
            return IntFromArray(input);
        }


        private double read_prozessdaten_value_in_Celius()
        {
            byte[] input = new byte[0];
            Hauptfenster.add_debug_log("Lese Prozessdaten");
            gerate.dev_IOlink.ProcessData(null, ref input);
            // Process data in tenths: raw 235 reads as 23.5 °C and raw −200 ({0xFF, 0x38}) as
            // −20.0 °C.
            return IntFromArray(input) * 0.1d;
        }


        /// <summary>
        /// Reads a 4-byte big-endian count from index 0x93 subindex 2; the resistance calibration
        /// averages these counts.
        /// </summary>
        private int read_aux_adc_raw_value()
        {
            Hauptfenster.add_debug_log("Lese read_aux_adc_raw_value");

            byte[] input = new byte[4];
            gerate.dev_IOlink.ReadDeviceData(0x93, 2, ref input);
            // The device sends the most significant byte first; reversing gives the little-endian
            // order BitConverter.ToInt32 expects on the usual little-endian host, so {0x00, 0x01,
            // 0x86, 0xA0} becomes 100000. The log shows the reversed bytes.
            Array.Reverse(input);
            int result = BitConverter.ToInt32(input, 0);
            Hauptfenster.add_debug_log("read_aux_adc_raw_value: " + BitConverter.ToString(input));
            return result;
        }

        /// <summary>
        /// Reads anzahl counts with wait_ms between them and returns the integer mean, truncated
        /// toward zero: 100, 101 and 101 give 302 / 3 = 100. anzahl 0 throws DivideByZeroException,
        /// and the int sum must stay within int range for anzahl times the largest reading.
        /// </summary>
        private int read_aux_adc_raw_value_MW(int anzahl, int wait_ms)
        {
            List<int> erg_int = new List<int>();
            int erg_all = 0;
            for (int i = 0; i < anzahl; i++)
            {
                int result = read_aux_adc_raw_value();
                erg_int.Add(result);
                erg_all += result;
                Thread.Sleep(wait_ms);
            }
            Hauptfenster.add_debug_log("Lese read_aux_adc_raw_value Mittelwert");
            return erg_all / anzahl;
        }

        /// <summary>
        /// Same read as above but subindex 1; the millivolt calibration points take single counts
        /// from here.
        /// </summary>
        private int read_main_adc_raw_value()
        {
            Hauptfenster.add_debug_log("Lese read_main_adc_raw_value");
            byte[] input2 = new byte[4];
            gerate.dev_IOlink.ReadDeviceData(0x93, 1, ref input2);
            Array.Reverse(input2);
            int result = BitConverter.ToInt32(input2, 0);
            Hauptfenster.add_debug_log("read_main_adc_raw_value: " + BitConverter.ToString(input2));
            return result;
        }

        /* Standardprüfung* */

        /* Pruefgruppe: Versorgung*/


        /***********************************************/
        /***********************************************/
        /*Unter--Stromaufnahme Versorgung*/
        bool pruefung_0_0_0_Stromaufnahme_unter(bool einzelschritt)
        {
            // Measures supply current at the voltage of parameter 36 with current limit 33 and
            // records the 20-sample mean under index 1; the minimum is only logged.
            int pruef_index = 1;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter: Setze Spannung:" + prf_allg.get_paramter(36) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(36), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            // With einzelschritt true the supply is switched off and the matrix identified and
            // reset, so the step starts from known wiring; with false it reuses whatever the
            // previous step left switched.
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(   1, true);
            set_power_master_pruefling_plus(2, true);


            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            // Item4 of tolerance entry 1 is the settle time in milliseconds before sampling
            // starts.
            Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
            try
            {
                double dummy = 0;
                // 100 is a start value that any reading below 100 A replaces; twenty samples 130
                // ms apart take about 2.6 s plus read time.
                double mess_kleinste = 100;
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(130);
                    double dummy1 = gerate.dev_netzteil.getStromGemessen(0);
                    Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter Messwert:" + dummy1.ToString());
                    dummy += dummy1;
                    if (dummy1 < mess_kleinste)
                        mess_kleinste = dummy1;
                }
                Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter Kleinste:" + mess_kleinste.ToString());
                Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter MW:" + (dummy / 20.0).ToString());

                // Records the mean in amperes, e.g. twenty readings summing to 0.5 give 0.025 A,
                // and returns the verdict add_pruefergebnis gives for index 1.
                return prf_allg.add_pruefergebnis(pruef_index, dummy / 20.0, "A");
            }
            catch (Exception e)
            {
                // Any instrument exception lands here: logged with the method name, prf_allg
                // reset, and a modal message box shown before returning false.
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }


        /***********************************************/
        /***********************************************/
        /*Norm- Stromaufnahme Versorgung*/
        bool pruefung_0_1_0_Stromaufnahme_norm()
        {
            // Normal current under index 2 at the voltage of parameter 34. Unlike its neighbours
            // it always resets supply and matrix, which is why the supply group runs it first.
            int pruef_index = 2;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            Hauptfenster.add_debug_log("pruefung_0_1_0_Stromaufnahme_norm: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.Reset();
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            gerate.dev_matrix.Identifikation(ref matrix);
            gerate.dev_matrix.Reset();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");

            Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
            try
            {
                // An extra second on top of the tolerance wait; the twenty samples below follow
                // each other without any pause.
                Thread.Sleep(1000);

                double dummy = 0;
                for (int i = 0; i < 20; i++)
                    dummy += gerate.dev_netzteil.getStromGemessen(0);

                return prf_allg.add_pruefergebnis(pruef_index, dummy / 20.0, "A");
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }


        /*Über--Stromaufnahme Versorgung*/
        bool pruefung_0_2_0_Stromaufnahme_uber(bool einzelschritt)
        {
            // Over-voltage current under index 3 at the voltage of parameter 35, sampled the same
            // way as the under-voltage step.
            int pruef_index = 3;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            Hauptfenster.add_debug_log("pruefung_0_2_0_Stromaufnahme_uber: Setze Spannung:" + prf_allg.get_paramter(35) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(35), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);


            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);

            try
            {
                double dummy = 0;
                double mess_kleinste = 100;
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(130);
                    double dummy1 = gerate.dev_netzteil.getStromGemessen(0);
                    dummy += dummy1;
                    if (dummy1 < mess_kleinste)
                        mess_kleinste = dummy1;
                }
                Hauptfenster.add_debug_log("pruefung_0_2_0_Stromaufnahme_unter Kleinste:" + mess_kleinste.ToString());
                Hauptfenster.add_debug_log("pruefung_0_2_0_Stromaufnahme_unter MW:" + (dummy / 20.0).ToString());



                return prf_allg.add_pruefergebnis(pruef_index, dummy / 20.0, "A");
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
        }


        /***********************************************/
        /***********************************************/
        /*Lok- Leds prüfung*/
        bool pruefung_5_0_0_Factory_open(bool einzelschritt)
        {
            int pruef_index = 6;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            Hauptfenster.add_debug_log("pruefung_5_0_0_Factory_open: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);


            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            
            // Waits for IO-Link ready with limit 3000, then a fixed second before factory mode is
            // opened.
            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(1000);

            try
            {
                // The timeout for factorymode_open comes from tolerance entry 6, and its success
                // flag is the recorded value.
                bool ergebnis = prf_allg.factorymode_open(prf_allg.get_toleranz(pruef_index).Item4);
                return prf_allg.add_pruefergebnis(pruef_index, ergebnis, "");
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// LED test that drives the LED tester directly: writes each LED state to index 0x6A and
        /// evaluates the FT or HFT reference file. Returns true at once while the LED-skip item is
        /// checked, and with ignore_error set it returns true whatever the tester reported.
        /// </summary>
        bool pruefung_5_1_x_Leds_save(bool einzelschritt)
        {
            if (Hauptfenster.TSM_IgnorLED.Checked)
                return true;

            Hauptfenster.add_debug_log("pruefung_5_1_x_Leds: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);

            gerate.dev_netzteil.PowerOn(0);
            Thread.Sleep(500);

            try
            {
                Hauptfenster.add_debug_log("LED Socket Close");
                // The eyeVision connection is closed, given 500 ms and opened again before each
                // run; a false connect or an exception ends the step before factory mode is
                // touched.
                gerate.dev_led.eyeVision_disconnect();
                Hauptfenster.add_debug_log("LED Warte");
                Thread.Sleep(500);
                Hauptfenster.add_debug_log("LED Reconnect");
                bool erg = gerate.dev_led.eyeVision_connect();
                Thread.Sleep(500);
                if (erg == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_connect() Antwort: " + erg.ToString(), "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " +
                    MethodBase.GetCurrentMethod().Name.ToString() + ": \n" +
                    e.Message + "\n\nEyevision absturz", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            try
            {
                bool erg_all1 = false;
                bool erg_all2 = false;
                bool erg_all3 = false;
                bool erg_all4 = false;

                // Factory mode is opened with timeout 0 and its result ignored; the writes to 0x6A
                // below are attempted anyway and fail only by exception.
                prf_allg.factorymode_open(0);

                /*LEDs aus*/
                byte[] daten_aus = { 0x04 };
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                // Each state follows one order: write the byte, wait the tolerance time plus 100
                // ms, evaluate. Before every coloured state 0x04, the state the block comment
                // calls LEDs off, is written again with a 100 ms pause.
                prf_allg.write_io_link(0x6A, 0, daten_aus);
                Thread.Sleep(prf_allg.get_toleranz(7).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung AUS");
                // FT and HFT are tested separately, so with both flags set both files are
                // evaluated and dev_led.erg_all is read once after both.
                if (Hauptfenster.FT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_aus_ft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_aus_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (Hauptfenster.HFT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_aus_hft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_aus_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Copying erg_all only when it is true has the same effect as assigning it, since
                // the local starts false.
                if (gerate.dev_led.erg_all)
                    erg_all1 = gerate.dev_led.erg_all;
                prf_allg.add_pruefergebnis(7, erg_all1, "");

                /*V24 Grün*/
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, daten_aus);
                Thread.Sleep(100);
                byte[] daten_v24_gruen = { 0x01 };
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x01");
                prf_allg.write_io_link(0x6A, 0, daten_v24_gruen);
                Thread.Sleep(prf_allg.get_toleranz(8).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung V24 Gruen");
                if (Hauptfenster.FT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Gruen_ft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Gruen_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (Hauptfenster.HFT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Gruen_hft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Gruen_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (gerate.dev_led.erg_all)
                    erg_all2 = gerate.dev_led.erg_all;
                prf_allg.add_pruefergebnis(8, erg_all2, "");

                /*V24 Rot*/
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, daten_aus);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x02");
                byte[] daten_v24_rot = { 0x02 };
                prf_allg.write_io_link(0x6A, 0, daten_v24_rot);
                Thread.Sleep(prf_allg.get_toleranz(9).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung V24 ROT");
                if (Hauptfenster.FT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Rot_ft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Rot_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (Hauptfenster.HFT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Rot_hft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Rot_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (gerate.dev_led.erg_all)
                    erg_all3 = gerate.dev_led.erg_all;
                prf_allg.add_pruefergebnis(9, erg_all3, "");

                /*V26 Grün*/
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, daten_aus);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x03");
                byte[] daten_v26_gruen = { 0x03 };
                prf_allg.write_io_link(0x6A, 0, daten_v26_gruen);
                Thread.Sleep(prf_allg.get_toleranz(10).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung V26 Gruen");
                if (Hauptfenster.FT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V26_Gruen_ft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V26_Gruen_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (Hauptfenster.HFT && gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V26_Gruen_hft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V26_Gruen_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (gerate.dev_led.erg_all)
                    erg_all4 = gerate.dev_led.erg_all;
                prf_allg.add_pruefergebnis(10, erg_all4, "");

                /*Automatisch*/
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x00");
                byte[] daten_ende = { 0x00 };
                prf_allg.write_io_link(0x6A, 0, daten_ende);
                Thread.Sleep(prf_allg.get_toleranz(11).Item4);
                // Index 11 is recorded as 1 after writing 0x00, regardless of any reading; no
                // tester file is evaluated for this final state.
                prf_allg.add_pruefergebnis(11, 1d, "");

                Hauptfenster.add_debug_log("LED Auswertung Fertig");

                if (Hauptfenster.ignore_error == false)
                    return (erg_all1 && erg_all2 && erg_all3 && erg_all4);
                return true;
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                prf_allg.pruefung_reset();
                return false;
            }
        }

        /// <summary>
        /// Same LED sequence as pruefung_5_1_x_Leds_save, but prf_allg.led_prüfung writes, times
        /// and evaluates each state under indices 7 to 10, and 0x00 under 11 without a reference
        /// file.
        /// </summary>
        bool pruefung_5_1_x_Leds(bool einzelschritt)
        {
            int pruef_index = 7;

            // With the LED-skip item checked the step only waits five seconds and reports success,
            // so no result for indices 7 to 11 is recorded.
            if (Hauptfenster.TSM_IgnorLED.Checked)
            {
                Hauptfenster.add_debug_log("LED Prüfung Übersrpungen, keine eyeVision!");
                Hauptfenster.add_debug_log("Warte 5 Sekunden.....");
                Thread.Sleep(5000);
                Hauptfenster.add_debug_log("LED Prüfung fertig");
                return true;
            }

            Hauptfenster.add_debug_log("pruefung_5_1_x_Leds: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);

            gerate.dev_netzteil.PowerOn(0);
            Thread.Sleep(500);

            // If the LED tester connection cannot be set up the step returns false before factory
            // mode opens and without recording any result.
            if (!prf_allg.init_verbindung_led_tester())
                return false;

            try
            {
                string device = "";

                bool erg_all1 = false;
                bool erg_all2 = false;
                bool erg_all3 = false;
                bool erg_all4 = false;

                prf_allg.factorymode_open(0);

                byte[] daten_aus = { 0x04 };

                // FT is assigned after HFT, so with both flags set the FT file is used; with
                // neither set device stays empty for every state.
                if (Hauptfenster.HFT)
                    device = "Led_aus_hft.xml";
                if (Hauptfenster.FT)
                    device = "Led_aus_ft.xml";

                // pruef_index advances once per state, giving indices 7, 8, 9 and 10; the final
                // automatic state is fixed at 11.
                erg_all1 = prf_allg.led_prüfung(pruef_index, daten_aus, "LEDs aus", device, true);
                pruef_index++;

                byte[] daten_v24_gruen = { 0x01 };
                if (Hauptfenster.HFT)
                    device = "Led_V24_Gruen_hft.xml";
                if (Hauptfenster.FT)
                    device = "Led_V24_Gruen_ft.xml";

                erg_all2 = prf_allg.led_prüfung(pruef_index, daten_v24_gruen, "V24 Grün", device, true);
                pruef_index++;

                byte[] daten_v24_rot = { 0x02 };
                if (Hauptfenster.HFT)
                    device = "Led_V24_Rot_hft.xml";
                if (Hauptfenster.FT)
                    device = "Led_V24_Rot_ft.xml";
                erg_all3 = prf_allg.led_prüfung(pruef_index, daten_v24_rot, "V24 Rot", device, true);
                pruef_index++;

                byte[] daten_v26_gruen = { 0x03 };
                if (Hauptfenster.HFT)
                    device = "Led_V26_Gruen_hft.xml";
                if (Hauptfenster.FT)
                    device = "Led_V26_Gruen_ft.xml";
                erg_all4 = prf_allg.led_prüfung(pruef_index, daten_v26_gruen, "V26 Grün", device, true);


                byte[] daten_ende = { 0x00 };
                device = "";
                prf_allg.led_prüfung(11, daten_ende, "Automatisch", device, false);


                Hauptfenster.add_debug_log("LED Auswertung Fertig: Ergebnisse: " + erg_all1.ToString() + " " + erg_all2.ToString() + " " + erg_all3.ToString() + " " + erg_all4.ToString());

                // All four states must pass unless ignore_error is set, in which case the results
                // stay recorded but the step reports true.
                if (Hauptfenster.ignore_error == false)
                    return (erg_all1 && erg_all2 && erg_all3 && erg_all4);
                return true;
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                prf_allg.pruefung_reset();
                return false;
            }

        }


        /// <summary>
        /// Closes factory mode and records success under index 12 when ioLinkdevice then reports
        /// the module as locked.
        /// </summary>
        bool pruefung_5_2_0_Factory_close(bool einzelschritt)
        {
            int pruef_index = 12;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            Hauptfenster.add_debug_log("pruefung_3_2_0_Factory_close: Setze Spannung:" + prf_allg.get_paramter(2) + " und Strom:" + prf_allg.get_paramter(1));
            // Supply values here come from parameters 2 and 1, not 34 and 33 as in the
            // neighbouring steps, and the wait below uses tolerance entry 6 like the factory-open
            // step.
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(2), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(1), 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            try
            {
                Thread.Sleep(prf_allg.get_toleranz(6).Item4);

                prf_allg.factorymode_close();
                bool entsperrt = ioLinkdevice.istEntriegelt(gerate.dev_IOlink);
                // The recorded value is the negation, so istEntriegelt false counts as a passing
                // close.
                return prf_allg.add_pruefergebnis(pruef_index, !entsperrt, "");
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        /***********************************************/
        /***********************************************/
        bool get_modul_diag()
        {
            // Reads the identification objects 0x10 to 0x17 into the main window, requires TH in
            // the product name, flags a FAILSAFE name and, for HFT_TH and FT_TH, requires MULT,
            // rewriting module data when it is missing.
            double spg = prf_allg.get_paramter(33);
            double strom = prf_allg.get_paramter(34);

            //Zu prüfenden Kanal mit Netzteil verbinden
            gerate.dev_netzteil.PowerOff(0);
            // Going by the calls, parameter 34 reaches setSpannung and parameter 33 setStrom, the
            // same pairing the other steps use.
            gerate.dev_netzteil.setSpannung(strom, 0);
            gerate.dev_netzteil.setStrom(spg, 0);


            gerate.dev_netzteil.PowerOff(0);
            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            gerate.dev_matrix.Identifikation(ref matrix);
            gerate.dev_matrix.Reset();

            Thread.Sleep(100);

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);


            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");

            try
            {
                // The device is reset and factory mode opened with argument 10 before the
                // identification reads.
                prf_allg.reset_device(true, false, false);

                bool entsperrt = prf_allg.factorymode_open(10);

                // Each 2-byte buffer is passed by ref, so the text decoded with Encoding.Default
                // is whatever ReadDeviceData leaves in it.
                byte[] anzahl = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x10, 0, ref anzahl);
                Hauptfenster.modul_infos_VendorName = Encoding.Default.GetString(anzahl).ToString();

                byte[] anzahl1 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x11, 0, ref anzahl1);
                Hauptfenster.modul_infos_VendorText = Encoding.Default.GetString(anzahl1).ToString();

                byte[] anzahl2 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x12, 0, ref anzahl2);
                Hauptfenster.modul_infos_ProductName = Encoding.Default.GetString(anzahl2).ToString();

                byte[] anzahl3 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x13, 0, ref anzahl3);
                Hauptfenster.modul_infos_ProductID = Encoding.Default.GetString(anzahl3).ToString();

                byte[] anzahl4 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x14, 0, ref anzahl4);
                Hauptfenster.modul_infos_ProductText = Encoding.Default.GetString(anzahl4).ToString();

                byte[] anzahl5 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x15, 0, ref anzahl5);
                Hauptfenster.modul_infos_SerialNumber = Encoding.Default.GetString(anzahl5).ToString();

                byte[] anzahl6 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x16, 0, ref anzahl6);
                Hauptfenster.modul_infos_HardwareRevision = Encoding.Default.GetString(anzahl6).ToString();

                byte[] anzahl7 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x17, 0, ref anzahl7);
                Hauptfenster.modul_infos_FirmwareRevision = Encoding.Default.GetString(anzahl7).ToString();

                // The product name 0x12 is read once more for the checks that follow.
                byte[] anzahl8 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x12, 0, ref anzahl8);
                string tmp = Encoding.Default.GetString(anzahl8);

                string name = tmp.ToString();

                System.Windows.Forms.ListViewItem lvItem = new ListViewItem();
                lvItem.Text = "ModuleDiagnose Produktart";     // 
                lvItem.SubItems.Add("....TH.....");
                lvItem.SubItems.Add("....TH.....");
                lvItem.SubItems.Add(name);
                // String.Contains is ordinal and case-sensitive, so th or Th fail. A failing name
                // adds a red row and ends the step with false unless ignore_error is set.
                if (!name.Contains("TH"))
                {
                    lvItem.BackColor = System.Drawing.Color.Red;
                    prf_allg.einzelpruefung_add(lvItem);

                    if (Hauptfenster.ignore_error == false)
                        return false;

                }
                else
                {
                    lvItem.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.einzelpruefung_add(lvItem);
                }

                System.Windows.Forms.ListViewItem lvItem2 = new ListViewItem();
                lvItem2.Text = "ModuleDiagnose";     // A sub item has been added
                lvItem2.SubItems.Add("");
                lvItem2.SubItems.Add("");
                lvItem2.SubItems.Add(name);
                // A name containing FAILSAFE is only flagged violet and triggers a module-data
                // write whose result is not used; the step continues either way.
                if (name.Contains("FAILSAFE"))
                {
                    lvItem2.BackColor = System.Drawing.Color.Violet;
                    prf_allg.einzelpruefung_add(lvItem2);
                    schreibe_moduldaten(false);
                }
                else
                {
                    lvItem2.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.einzelpruefung_add(lvItem2);
                }

                // Only HFT_TH and FT_TH articles get the MULT check; other types reach the final
                // return true after the checks above.
                if (artikel_gewaehlt.modul_type == (byte)typ.HFT_TH || artikel_gewaehlt.modul_type == (byte)typ.FT_TH)
                {
                    prf_allg.factorymode_open(10);

                    byte[] anzahl9 = new byte[2];
                    gerate.dev_IOlink.ReadDeviceData(0x12, 0, ref anzahl9);
                    string tmp1 = Encoding.Default.GetString(anzahl9);

                    string name10 = tmp1.ToString();

                    // Without MULT a red row is added and module data rewritten; a successful
                    // write returns true, a failed one returns false unless ignore_error is set,
                    // which falls through to true.
                    if (!name10.Contains("MULT"))
                    {
                        System.Windows.Forms.ListViewItem lvItem3 = new ListViewItem();
                        lvItem3.Text = "ModuleDiagnose Produktname";     // A sub item has been added
                        lvItem3.SubItems.Add("MULT-PAR");
                        lvItem3.SubItems.Add("MULT-PAR");
                        lvItem3.SubItems.Add(name10);
                        lvItem3.BackColor = System.Drawing.Color.Red;
                        prf_allg.einzelpruefung_add(lvItem3);

                        if (schreibe_moduldaten(false))
                            return true;

                        if (Hauptfenster.ignore_error == false)
                            return false;
                    }
                    else
                    {
                        System.Windows.Forms.ListViewItem lvItem3 = new ListViewItem();
                        lvItem3.Text = "ModuleDiagnose Produktname";     // A sub item has been added
                        lvItem3.SubItems.Add("MULT-PAR");
                        lvItem3.SubItems.Add("MULT-PAR");
                        lvItem3.SubItems.Add(name10);
                        lvItem3.BackColor = System.Drawing.Color.YellowGreen;
                        prf_allg.einzelpruefung_add(lvItem3);
                    }
                }

            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }


        /***********************************************/
        /***********************************************/
        bool schreibe_moduldaten(bool einzelschritt)
        {

            // Writes the module data set in factory mode: powers the module, waits for IO-Link,
            // opens factory mode, writes the data for HFT_TH or FT_TH, commits with 0xA5 to 0x61,
            // closes factory mode and resets the device. Other module types record a failure row.
            double spg = prf_allg.get_paramter(33);
            double strom = prf_allg.get_paramter(34);

            Hauptfenster.add_debug_log("schreibe_moduldaten: Setze Spannung:" + strom.ToString() + " und Strom:" + spg.ToString());
            gerate.dev_netzteil.setSpannung(strom, 0);
            gerate.dev_netzteil.setStrom(spg, 0);
            gerate.dev_kalibrator.Reset();

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);


            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");

            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);
            Hauptfenster.add_debug_log("IO-LINK.");
            try
            {
                bool entsperrt = prf_allg.factorymode_open(1000);


                // The error text names 20 and 21 as the accepted type numbers; with ignore_error
                // the store below still runs for any other type.
                if (artikel_gewaehlt.modul_type == (byte)typ.HFT_TH || artikel_gewaehlt.modul_type == (byte)typ.FT_TH)
                {
                    prf_allg.schreibe_moduldaten_allg();
                }
                else
                {
                    prf_allg.add_pruefergebnis("Modul Type " + artikel_gewaehlt.modul_type.ToString() + " ungueltig oder unbekannt, Erwartet: 20 (HFT TH) oder 21 (FT TH) ", "", "", "Fehler", false);
                    if (Hauptfenster.ignore_error == false)
                        return false;
                }


                Hauptfenster.add_debug_log("Speichern....");

                // The 2.5 s wait after the commit comes before factory mode is closed and the
                // device reset.
                byte[] speichern= { 0xA5};
                prf_allg.write_io_link(0x61, 0,  speichern);


                prf_allg.warten(2500, " bis Speicherung durchgeführt ist.");

                /*Factorymodus close*/
                prf_allg.factorymode_close();

                // All three reset options are set here, unlike the measurement steps, and the
                // ready wait allows 10 s afterwards.
                prf_allg.reset_device(true, true, true);
                prf_allg.wait_IO_Link_ready(10000);

                prf_allg.add_pruefergebnis("Speicherrn", "", "", "OK", true);

                return true;
            }
            catch (Exception e)
            {
                // An exception records its full text as a failed row; with ignore_error set it
                // falls through to return true.
                prf_allg.add_pruefergebnis("Fehler: ", "", "", e.ToString(), false);
                if (Hauptfenster.ignore_error == false)
                    return false;
            }

            return true;
        }







        /***********************************************/
        /***********************************************/
        bool schreibe_moduldaten_ohne_Factory(bool einzelschritt)
        {

            // Same power-up as schreibe_moduldaten, but no factory mode, commit or reset: the
            // outcome is that of write_moduldata_SpecificTag.
            double spg = prf_allg.get_paramter(33);
            double strom = prf_allg.get_paramter(34);

            Hauptfenster.add_debug_log("schreibe_moduldaten: Setze Spannung:" + strom.ToString() + " und Strom:" + spg.ToString());
            gerate.dev_netzteil.setSpannung(strom, 0);
            gerate.dev_netzteil.setStrom(spg, 0);
            gerate.dev_kalibrator.Reset();

            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);


            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");

            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);
            try
            {
                // An exception from the writer records its text as a failed row and, with
                // ignore_error, falls through to return true.
                return prf_allg.write_moduldata_SpecificTag();
            }
            catch (Exception e)
            {
                prf_allg.add_pruefergebnis("Fehler: ", "", "", e.ToString(), false);
                if (Hauptfenster.ignore_error == false)
                    return false;
            }

            return true;
        }


        /***********************************************/
        /***********************************************/
        bool pruefung_4_0_0_Temperaturmessung(bool einzelschritt)
        {
            // Records three temperature readings under indices 3, 4 and 5: relay 2_4 alone, a
            // resistance source with mode 0x02 in 0x47, and a calibrator voltage with mode 0x00.
            // All three are taken before the list is checked, so a failing first reading does not
            // skip the others.
            int pruef_index = 3;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            Hauptfenster.add_debug_log("pruefung_4_0_0_Temperaturmessung: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);


            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            gerate.dev_netzteil.PowerOn(0);

            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);

            // Reset with only the third option set, then another ready wait, before the first
            // reading.
            prf_allg.reset_device(false,false,true);
            prf_allg.wait_IO_Link_ready(3000);

            try
            {
                double dummy1 = 0;
                List<bool> erg_list = new List<bool>();

                pruef_index = 3;

                prf_allg.set_relais_2_4(true);
                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);


                // Process data divided by ten gives °C, e.g. raw 253 is recorded as 25.3 °C.
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                pruef_index++;


                /*Ohm Messung*/
                set_speise_ohm(true);

                // Resistance comes from the calibrator at parameter 37 or from the 120 Ohm relay,
                // chosen by use_relais_for_ohm; set_speise_ohm has just disabled the calibrator
                // output, hence the explicit enable.
                if (Hauptfenster.use_relais_for_ohm == false)
                {
                    gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(37));
                    gerate.dev_kalibrator.setOutputEnable();
                }
                else
                {
                    prf_allg.set_relais_120Ohm(true);
                }
                Thread.Sleep(250);


                Hauptfenster.add_debug_log("Umschalten auf externe Vergleichsstelle");
                // 0x02 written to 0x47 selects the mode the log calls external reference junction;
                // the process value is read only after the tolerance wait of index 4.
                byte[] input = new byte[] { 0x02 };
                prf_allg.write_io_link(0x47, 0, input);


                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);

                // set_speise_ohm(false) opens the resistance path and drops all relays, and in
                // relay mode the 120 Ohm relay is switched off once more.
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                set_speise_ohm(false);    //AUS           Sicherheits aus
                if (Hauptfenster.use_relais_for_ohm)
                    prf_allg.set_relais_120Ohm(false);

                pruef_index++;

                Hauptfenster.add_debug_log("Umschalten auf Messung ohne Vergleichsstelle");
                // 0x00 to 0x47 selects the mode without reference junction before the voltage path
                // takes over from the resistance path.
                input = new byte[] { 0x00 };
                prf_allg.write_io_link(0x47, 0, input);
                prf_allg.set_relais_2_4(false);

                Thread.Sleep(50);
                // set_speise_spannung disables the calibrator before switching, so the level is
                // set and the output enabled only afterwards.
                set_speise_spannung(true, false);


                // Parameter 38 divided by 1000, the same scaling the calibration steps use for
                // values their logs label mV.
                gerate.dev_kalibrator.setSpannungAusgang((prf_allg.get_paramter(38) / 1000));
                gerate.dev_kalibrator.setOutputEnable();

                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);

                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                set_speise_spannung(false, false);

                // The final release repeats the switch-off calls so relay, resistance and voltage
                // paths are all open whichever path was used last.
                prf_allg.set_relais_2_4(false);
                set_speise_ohm(false);
                set_speise_spannung(false, false);


                foreach (bool item in erg_list)
                {
                    if (item == false)
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Splits a voltage across supply channels 0 and 1 with channel 0 capped at 28: 35 gives 28
        /// and 7, while 20 gives 20 on channel 0 and 0.1 on channel 1. Exactly 28 takes the else
        /// branch.
        /// </summary>
        private void set_spannung_dual(double spannung)
        {
            double u1=0;
            double u2 = 0;

            if (spannung > 28)
            {
                gerate.dev_netzteil.setSpannung(28, 0);
                gerate.dev_netzteil.setSpannung(spannung - 28, 1);
                u1 = 28;
                u2 = spannung - 28;
            }
            else
            {
                gerate.dev_netzteil.setSpannung(spannung, 0);
                gerate.dev_netzteil.setSpannung(0.1, 1);
                u1 = spannung;
                u2 = 0.1;
            }
            Hauptfenster.add_debug_log("set_spannung_dual: Setze Spannung 1 :" + u1.ToString() + " Setze Spannung 2 :" + u2.ToString());

        }
        /// <summary>
        /// Tests one bit: b = 0x30 with pos 5 gives 0x30 &amp; 0x20 ≠ 0, so true; pos 3 gives
        /// false.
        /// </summary>
        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }
        /***********************************************/
        /***********************************************/
        bool pruefung_6_0_0_Spannungsüberwachung(bool einzelschritt)
        {
            // Checks the module's supply monitor: powers it through both channels in series, reads
            // byte 3 of index 0x45 at the start voltage and at parameters 39 to 42, and records
            // indices 13 to 17. A reading is recorded as 0 for no flag, 20 for the over flag
            // alone, 10 for the under flag alone, or otherwise the byte's hex digits read as a
            // decimal number.
            int pruef_index = 13;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            Hauptfenster.add_debug_log("pruefung_6_0_0_Spannungsüberwachung: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);
            // Channel 1 starts at 0 V with the same current limit; both channels are off and the
            // matrix is reset before any path is closed.
            gerate.dev_netzteil.setSpannung(0, 1);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 1);
            gerate.dev_netzteil.PowerOff(0);
            gerate.dev_netzteil.PowerOff(1);

            gerate.dev_matrix.Reset();


            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }


            // Relay 2_4 stays on for the whole test and is released only in the cleanup on the
            // normal path.
            prf_allg.set_relais_2_4(true);

            set_power_master_ground(1, true);
            // With rails 1 and 2 this closes 126 and 187 on rail 1 again and puts 125 and 186 on
            // rail 2.
            set_ext_power_master(1, 2, true);

            Hauptfenster.add_debug_log("Verbinde Netzteil 1 (+),125 mit Netzteil 2 (-),128 über Schine: " + 2.ToString());
            // Rail 2 now also takes 128, so channel 0 plus, master plus and channel 1 minus share
            // one rail; rail 3 then links channel 1 plus (127) to module input 190.
            gerate.dev_matrix.Set_Corsspoint(2, 125, true);
            gerate.dev_matrix.Set_Corsspoint(2, 128, true);

            Hauptfenster.add_debug_log("Verbinde Netzteil 2 (+),127 mit Prüfling (+),190 über Schine: " + 3.ToString());
            gerate.dev_matrix.Set_Corsspoint(3, 127, true);
            gerate.dev_matrix.Set_Corsspoint(3, 190, true);


            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            gerate.dev_netzteil.PowerOn(0);

            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 1 ein");
            gerate.dev_netzteil.PowerOn(1);


            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);

            // Reset with the third option only, then another ready wait, before the first status
            // read.
            prf_allg.reset_device(false,false,true);
            prf_allg.wait_IO_Link_ready(3000);


            try
            {
                List<bool> erg_list = new List<bool>();

                /*Direkte messung auf der Datastore!*/

                byte[] daten = new byte[2];
                // ReadDeviceData receives the array by ref; byte 3 is read below and
                // BitConverter.ToInt32 needs four bytes, so the reply must hold at least four or
                // an exception sends the step to the catch.
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref daten);

                Hauptfenster.add_debug_log("Lese Daten von 0x45:  "+BitConverter.ToString(daten, 0));
              
                int value = BitConverter.ToInt32(daten, 0);

                // Bit 5 of byte 3 is taken as the over flag and bit 4 as the under flag.
                bool over_uals = IsBitSet(daten[3], 5);
                bool under_uals = IsBitSet(daten[3], 4);


                if (over_uals ==false && under_uals == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(daten[3].ToString("X2")), ""));

                pruef_index++;



                double value_changed;

                // Parameter 39 is the first changed voltage; the reading should show the over flag
                // alone.
                value_changed = prf_allg.get_paramter(39);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + value_changed.ToString());
                set_spannung_dual(value_changed);                

                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                daten = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref daten);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(daten, 0));

                value = BitConverter.ToInt32(daten, 0);

                over_uals = IsBitSet(daten[3], 5);
                under_uals = IsBitSet(daten[3], 4);


                // The over flag alone records 20, the same number the hex fallback would give for
                // a byte of exactly 0x20.
                if (over_uals == true && under_uals == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 20, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(daten[3].ToString("X2")), ""));

                pruef_index++;


                // Parameter 40: neither flag set is expected again.
                value_changed = prf_allg.get_paramter(40);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + value_changed.ToString());
                set_spannung_dual(value_changed);

                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                daten = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref daten);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(daten, 0));

                value = BitConverter.ToInt32(daten, 0);

                over_uals = IsBitSet(daten[3], 5);
                under_uals = IsBitSet(daten[3], 4);


                if (over_uals == false && under_uals == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(daten[3].ToString("X2")), ""));

                pruef_index++;


                // Parameter 41: the under flag alone is expected.
                value_changed = prf_allg.get_paramter(41);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + value_changed.ToString());
                set_spannung_dual(value_changed);

                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                daten = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref daten);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(daten, 0));
                value = BitConverter.ToInt32(daten, 0);
                over_uals = IsBitSet(daten[3], 5);
                under_uals = IsBitSet(daten[3], 4);

                // The under flag alone records 10, matching the hex text of a byte of exactly
                // 0x10.
                if (over_uals == false && under_uals == true)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 10, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(daten[3].ToString("X2")), ""));

                pruef_index++;

                // Parameter 42: neither flag set; this wait goes through prf_allg.warten instead
                // of Thread.Sleep.
                value_changed = prf_allg.get_paramter(42);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + value_changed.ToString());
                set_spannung_dual(value_changed);


                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4);
                daten = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref daten);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(daten, 0));
                value = BitConverter.ToInt32(daten, 0);
                over_uals = IsBitSet(daten[3], 5);
                under_uals = IsBitSet(daten[3], 4);


                if (over_uals == false && under_uals == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(daten[3].ToString("X2")), ""));





                // Cleanup runs only on the normal path: relay off, supply paths opened, prf_allg
                // reset and a 2 s wait, all before the result list is checked.
                prf_allg.set_relais_2_4(false);

                set_ext_power_master(1, 2, false);

                prf_allg.pruefung_reset();
                prf_allg.warten(2000, "Reset_Device nach Spannungstest");

                // Every recorded result must be true; one false result fails the step although all
                // readings were recorded.
                foreach (bool item in erg_list)
                {
                    if (item == false)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        /***********************************************/
        /***********************************************/
        /*Bootloader test */

        bool pruefung_7_0_0_Bootloader(bool einzelschritt)
        {
            // Skipped with success while the LED-skip menu item is checked, because both checks
            // here use the LED tester.
            if (Hauptfenster.TSM_IgnorLED.Checked)
                return true;

            // Indices 18 to 20: a tester check with Led_bootloader_Gruen2_hft.xml at parameter 43,
            // a check with Led_bootloader_Gruen1_hft.xml after a power cycle at parameter 44, then
            // IO-Link ready.
            int pruef_index = 18;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            Hauptfenster.add_debug_log("pruefung_7_0_0_Bootloader: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);
            // Channel 1 gets a current limit of 0.001; channel 0 voltage is not set here,
            // set_spannung_dual below sets both channels.
            gerate.dev_netzteil.setStrom(0.001, 1);
            gerate.dev_netzteil.PowerOff(0);
            gerate.dev_netzteil.PowerOff(1);

            gerate.dev_matrix.Reset();
            Hauptfenster.add_debug_log("Schalte Matrix");

            prf_allg.set_relais_2_4(true);

            try
            {
                List<bool> erg_list = new List<bool>();
                bool setze = true;


                /*Interface aus Kanal 1 verbinden*/
                Hauptfenster.add_debug_log("Verbinde=" + setze.ToString() + " Netzteil(-),126 mit IOMaster(-),187 über Schiene: " + 1.ToString());
                // Rail 1: supply minus to master minus; rail 2: channel 0 plus to channel 1 minus;
                // rail 3: channel 1 plus to module input pin 2 (191).
                gerate.dev_matrix.Set_Corsspoint(1, 126, setze);
                gerate.dev_matrix.Set_Corsspoint(1, 187, setze);

                /*Spannung vom Interface auf Kanal 1*/
                Hauptfenster.add_debug_log("Verbinde=" + setze.ToString() + " Netzteil 1 (+),125 mit Netzteil 2 (-),128 über Schiene: " + 2.ToString());
                gerate.dev_matrix.Set_Corsspoint(2, 125, setze);
                gerate.dev_matrix.Set_Corsspoint(2, 128, setze);

                Hauptfenster.add_debug_log("Verbinde=" + setze.ToString() + " Netzteil 2 (+),127 mit Pruefling(InPin2),191 über Schiene: " + 3.ToString());
                gerate.dev_matrix.Set_Corsspoint(3, 127, setze);
                gerate.dev_matrix.Set_Corsspoint(3, 191, setze);




                // Parameter 43 is split across both channels before they are switched on.
                double tmp = prf_allg.get_paramter(43);
                set_spannung_dual(tmp);

                prf_allg.warten(100, "");

                gerate.dev_netzteil.PowerOn(0);
                gerate.dev_netzteil.PowerOn(1);

                Hauptfenster.add_debug_log("Verbinde=" + setze.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 über Schine: " + 2.ToString());
                // Rail 2 also takes module input pin 1 (190), joining it to channel 0 plus and
                // channel 1 minus; this is the line that is cycled below.
                gerate.dev_matrix.Set_Corsspoint(2, 125, setze);
                gerate.dev_matrix.Set_Corsspoint(2, 190, setze);

                try
                {
                    Hauptfenster.add_debug_log("LED Socket Close");
                    // eyeVision connection closed and opened again with 500 ms pauses; a false
                    // connect or an exception ends the step.
                    gerate.dev_led.eyeVision_disconnect();
                    Hauptfenster.add_debug_log("LED Warte");
                    Thread.Sleep(500);
                    Hauptfenster.add_debug_log("LED Reconnect");
                    bool erg = gerate.dev_led.eyeVision_connect();
                    Thread.Sleep(500);
                    if (erg == false)
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_connect() Antwort: " + erg.ToString(), "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Hauptfenster.add_debug_log("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                    prf_allg.pruefung_reset();
                    MessageBox.Show("Fehler in Funktion: " +
                        MethodBase.GetCurrentMethod().Name.ToString() + ": \n" +
                        e.Message + "\n\nEyevision absturz", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

                bool erg_all = false;

                // Tolerance entry 18 Item4 plus 100 ms before the first tester check.
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung Bootloader Gruen LED2");
                if (gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_bootloader_Gruen2_hft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_bootloader_Gruen2_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // Equivalent to recording gerate.dev_led.erg_all: false records false, true
                // records true.
                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, erg_all, "");
                }
                else
                {
                    erg_all = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, erg_all, "");
                }
                erg_list.Add(erg_all);

                /*Setze Bootloader mode HIGH */
                tmp = prf_allg.get_paramter(44);
                // Parameter 44 is set across both channels before pin 1 is cycled, so the restart
                // happens with the new level on pin 2.
                set_spannung_dual(tmp);

                prf_allg.warten(100, " - bis Spannung stabil ist");
                Hauptfenster.add_debug_log("Prüfling abschalten");

                /*Prüfling Versorgung Spannungfrei*/
                setze = false;
                Hauptfenster.add_debug_log("Verbinde=" + setze.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 über Schine: " + 2.ToString());
                // Opening 190 on rail 2 removes pin 1 from the supply; after 300 ms it is closed
                // again, a power cycle done through the matrix.
                gerate.dev_matrix.Set_Corsspoint(2, 125, setze);
                gerate.dev_matrix.Set_Corsspoint(2, 190, setze);

                prf_allg.warten(300, " - Prüfling L+ abschalten und einschalten");//Prüfling einschalten
                Hauptfenster.add_debug_log("Prüfling einschalten");
                /*Prüfling Versorgung Einschalten*/
                setze = true;
                Hauptfenster.add_debug_log("Verbinde=" + setze.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 über Schine: " + 2.ToString());
                gerate.dev_matrix.Set_Corsspoint(2, 125, setze);
                gerate.dev_matrix.Set_Corsspoint(2, 190, setze);
                pruef_index++;


                erg_all = false;
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung Bootloader Gruen LED1");
                if (gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_bootloader_Gruen1_hft.xml") == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_bootloader_Gruen1_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, erg_all, "");
                }
                else
                {
                    erg_all = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, erg_all, "");
                }
                erg_list.Add(erg_all);


                pruef_index++;

                Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
                // Index 20 is recorded true after the ready wait.
                prf_allg.wait_IO_Link_ready(3000);
                prf_allg.add_pruefergebnis(pruef_index, true, "");
                erg_list.Add(true);

                prf_allg.set_relais_2_4(false);

                prf_allg.pruefung_reset();

                // Relay 2_4 off and the prf_allg reset happen before this check, so both occur on
                // the normal path even when a result failed.
                foreach (bool item in erg_list)
                {
                    if (item == false)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }


        bool pruefung_8_0_0_Kalibrierung(bool einzelschritt)
        {
            // Two-point calibration for three ranges under indices 21 to 44. Averaged counts at
            // two resistance setpoints feed berechnung_Ohm; type E (0x0E) and type R (0x0F)
            // voltage points feed berechnung_mV. The three gain words go to 0x66 and the three
            // offsets to 0x63 as big-endian pairs, committed with 0xA5 to 0x61.
            int pruef_index = 21;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            Hauptfenster.add_debug_log("pruefung_8_0_0_Kalibrierung: Setze Spannung:" + prf_allg.get_paramter(34) + " und Strom:" + prf_allg.get_paramter(33));
            gerate.dev_netzteil.setSpannung(prf_allg.get_paramter(34), 0);
            gerate.dev_netzteil.setStrom(prf_allg.get_paramter(33), 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);


            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            gerate.dev_netzteil.PowerOn(0);
            
            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);
            try
            {
                byte[] neuer_wert_mV_offset = new byte[6];
                byte[] neuer_wert_R = new byte[6];

                int messwert_M1 = 0;
                int messwert_M2 = 0;

                List<bool> erg_list = new List<bool>();

                // Reset and ready wait are recorded as index 21 true; index 22 then records the
                // unlock state read back from ioLinkdevice, not factorymode_open's own result.
                prf_allg.reset_device(false, false, true);
                prf_allg.wait_IO_Link_ready(3000);

                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;

                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                bool entsperrt = prf_allg.factorymode_open(prf_allg.get_toleranz(pruef_index).Item4);

                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ioLinkdevice.istEntriegelt(gerate.dev_IOlink), ""));
                prf_allg.wait_IO_Link_ready(3000);
                pruef_index++;


                /* Messung Ohm Messpunkt 1*/
                if (Hauptfenster.use_relais_for_ohm == false)
                {
                    Hauptfenster.add_debug_log("Schalte Kalibrator auf " + prf_allg.get_paramter(45).ToString() + " Ohm");
                    // Point 1: calibrator at parameter 45 or the 100 Ohm relay; the calibrator
                    // output is enabled only after set_speise_ohm and the mode writes, since
                    // set_speise_ohm disables it.
                    gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(45));
                }
                else
                {
                    prf_allg.set_relais_100Ohm(true);
                }

                prf_allg.set_relais_2_4(true);
                set_speise_ohm(true);

                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;


                Hauptfenster.add_debug_log("Write DeviceTyp Typ E");
                byte[] switch_0x0E = { 0x0E };
                // switch_mode with 0x0E, timeout from tolerance entry 24 and argument 3; its
                // double result is the index 24 value.
                double ergebnis_mode = prf_allg.switch_mode(switch_0x0E, prf_allg.get_toleranz(pruef_index).Item4, 3);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_mode, ""));
                pruef_index++;

                Hauptfenster.add_debug_log("Externe Vergleichstabelle PT1000");
                byte[] input = new byte[] { 0x03 };
                // 0x03 written to 0x47 selects the mode the log calls PT1000 reference table; the
                // first byte read back is recorded under index 25.
                prf_allg.write_io_link(0x47, 0, input);

                Hauptfenster.add_debug_log("Prüfen Externe Vergleichstabelle PT1000");
                input = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x47, 0, ref input);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, input[0], ""));

                gerate.dev_kalibrator.setOutputEnable();
                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");

                Hauptfenster.add_debug_log("Messwert ");
                // Sample count and spacing come from parameters 93 and 94 through Convert.ToInt32,
                // which rounds half to even, so 4.5 gives 4.
                messwert_M1 = read_aux_adc_raw_value_MW(System.Convert.ToInt32(prf_allg.get_paramter(93)), System.Convert.ToInt32(prf_allg.get_paramter(94)));
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;

                /*Ohm Messpunkt 2*/
                if (Hauptfenster.use_relais_for_ohm == false)
                {
                    // Point 2: the calibrator is disabled while its resistance changes to
                    // parameter 46 and enabled again; in relay mode the 1300 Ohm relay is added.
                    gerate.dev_kalibrator.setOutputDisable();
                    Hauptfenster.add_debug_log("Schalte Kalibrator auf " + prf_allg.get_paramter(46).ToString() + " Ohm");
                    gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(46));
                    gerate.dev_kalibrator.setOutputEnable();
                }
                else
                {
                    prf_allg.set_relais_1300Ohm(true);
                }

                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");

                Hauptfenster.add_debug_log("Messwert 2 ");
                messwert_M2 = read_aux_adc_raw_value_MW(System.Convert.ToInt32(prf_allg.get_paramter(93)), System.Convert.ToInt32(prf_allg.get_paramter(94)));

                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));


                // Both sources are released and the resistance path opened before the calculation.
                if (Hauptfenster.use_relais_for_ohm == false)
                    gerate.dev_kalibrator.setOutputDisable();
                else
                    prf_allg.set_relais_1300Ohm(false);
                set_speise_ohm(false);
                pruef_index++;

                /*Berechnung des Faktors aus Messwert 1 (GAINadj) und Messwert 2 (OFFSETadj)*/

                Hauptfenster.add_debug_log("Berechnung Faktor aus Messwert 1: " + messwert_M1.ToString() + " und Messwert2: " + messwert_M2.ToString());
                
                // Preset to 0: if berechnung_Ohm rejects the gain it returns before assigning, so
                // 0 and 0 are what gets packed and stored.
                ushort GAINadj = 0;
                short OFFSETadj = 0;

                // Reference points 100 and 1300 pair with M1 and M2 in that order, with ADC gain
                // 1; index 29 is recorded true whatever berechnung_Ohm returns.
                berechnung_Ohm(100, 1300, messwert_M1, messwert_M2, 1, ref GAINadj, ref OFFSETadj);

                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + GAINadj.ToString() + " und OFFSETadj: " + OFFSETadj.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));



                /*Byte konventierung für schreibe auf DatastorageIndexe*/
                byte[] tmp_GAINadj = BitConverter.GetBytes(GAINadj);
                // GetBytes gives little-endian bytes on the usual host and Reverse makes them
                // big-endian: GAINadj 36048 (0x8CD0) becomes {0x8C, 0xD0}, OFFSETadj −2 becomes
                // {0xFF, 0xFE}.
                Array.Reverse(tmp_GAINadj);

                byte[] tmp_OFFSETadj = BitConverter.GetBytes(OFFSETadj);
                Array.Reverse(tmp_OFFSETadj);


                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + tmp_GAINadj.ToString() + " und OFFSETadj: " + tmp_OFFSETadj.ToString());

                // Bytes 0 and 1 of both 6-byte buffers belong to the resistance range, 2 and 3 to
                // type E, 4 and 5 to type R.
                neuer_wert_R[0] = tmp_GAINadj[0];
                neuer_wert_R[1] = tmp_GAINadj[1];

                neuer_wert_mV_offset[0] = tmp_OFFSETadj[0];
                neuer_wert_mV_offset[1] = tmp_OFFSETadj[1];

                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(neuer_wert_R));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(neuer_wert_mV_offset));



                /*Spannungsmessung Typ E*/
                pruef_index = 30;
                // Voltage points: relay 2_4 off and 0x00 written to 0x47, read back as index 30.
                prf_allg.set_relais_2_4(false);

                Hauptfenster.add_debug_log("keine Vergleichsstelle");
                input = new byte[] { 0x00 };
                prf_allg.write_io_link(0x47, 0, input);

                Hauptfenster.add_debug_log("keine Vergleichsstelle");
                input = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x47, 0, ref input);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, input[0], ""));
                pruef_index++;

                gerate.dev_kalibrator.setOutputDisable();
                Hauptfenster.add_debug_log("Schalte Kalibrator auf " + prf_allg.get_paramter(47).ToString() + " mV");
                // Point E1 at parameter 47 with its sign inverted and reversed wiring; the
                // calibrator output is enabled only after the path is closed.
                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(47) / -1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                set_speise_spannung(true, true);
                gerate.dev_kalibrator.setOutputEnable();
                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");
                Hauptfenster.add_debug_log("Messwert ");
                // A single reading, not averaged like the resistance points.
                messwert_M1 = read_main_adc_raw_value();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;

                gerate.dev_kalibrator.setOutputDisable();
                Hauptfenster.add_debug_log("Schalte Kalibrator auf " + prf_allg.get_paramter(48).ToString() + " mV");
                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(48) / 1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                set_speise_spannung(true, false);
                gerate.dev_kalibrator.setOutputEnable();
                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");
                Hauptfenster.add_debug_log("Messwert ");
                messwert_M2 = read_main_adc_raw_value();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));

                set_speise_spannung(false, false);
                gerate.dev_kalibrator.setOutputDisable();
                pruef_index++;

                /*Berechnung des Faktors aus Messwert 1 (GAINadj) und Messwert 2 (OFFSETadj)*/
                Hauptfenster.add_debug_log("Berechnung Faktor aus Messwert 1: " + messwert_M1.ToString() + " und Messwert2: " + messwert_M2.ToString());
                GAINadj = 0;
                OFFSETadj = 0;

                // Reference points −8 and 75 for type E with ADC gain 8; they must match the
                // setpoints of parameters 47 and 48, because berechnung_mV treats them as the true
                // inputs behind M1 and M2.
                berechnung_mV(-8, 75, messwert_M1, messwert_M2, 8, ref GAINadj, ref OFFSETadj);

                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + GAINadj.ToString() + " und OFFSETadj: " + OFFSETadj.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));



                /*Byte konventierung für schreibe auf DatastorageIndexe*/
                tmp_GAINadj = BitConverter.GetBytes(GAINadj);
                Array.Reverse(tmp_GAINadj);

                tmp_OFFSETadj = BitConverter.GetBytes(OFFSETadj);
                Array.Reverse(tmp_OFFSETadj);


                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + tmp_GAINadj.ToString() + " und OFFSETadj: " + tmp_OFFSETadj.ToString());

                // Type E words go into bytes 2 and 3 of each buffer.
                neuer_wert_R[2] = tmp_GAINadj[0];
                neuer_wert_R[3] = tmp_GAINadj[1];

                neuer_wert_mV_offset[2] = tmp_OFFSETadj[0];
                neuer_wert_mV_offset[3] = tmp_OFFSETadj[1];

                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(neuer_wert_R));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(neuer_wert_mV_offset));



                /*Spannungsmessung Typ R*/
                pruef_index = 36;
                gerate.dev_kalibrator.setOutputDisable();
                Hauptfenster.add_debug_log("Schalte Kalibrator auf " + prf_allg.get_paramter(49).ToString() + " mV");
                // Type R points: parameter 49 inverted with reversed wiring, then the mode switch
                // to 0x0F under index 37 before the first reading.
                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(49) / -1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                set_speise_spannung(true, true);
                gerate.dev_kalibrator.setOutputEnable();
                pruef_index++;

                Hauptfenster.add_debug_log("Write DeviceTyp Typ R");
                byte[] switch_0x0F = { 0x0F };
                ergebnis_mode = prf_allg.switch_mode(switch_0x0F, prf_allg.get_toleranz(pruef_index).Item4, 3);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_mode, ""));
                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");
                Hauptfenster.add_debug_log("Messwert ");
                messwert_M1 = read_main_adc_raw_value();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;

                gerate.dev_kalibrator.setOutputDisable();
                Hauptfenster.add_debug_log("Schalte Kalibrator auf " + prf_allg.get_paramter(50).ToString() + " mV");
                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(50) / 1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                set_speise_spannung(true, false);
                gerate.dev_kalibrator.setOutputEnable();
                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");
                Hauptfenster.add_debug_log("Messwert ");
                messwert_M2 = read_main_adc_raw_value();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));

                set_speise_spannung(false, false);
                gerate.dev_kalibrator.setOutputDisable();
                pruef_index++;

                /*Berechnung des Faktors aus Messwert 1 (GAINadj) und Messwert 2 (OFFSETadj)*/

                Hauptfenster.add_debug_log("Berechnung Faktor aus Messwert 1: " + messwert_M1.ToString() + " und Messwert2: " + messwert_M2.ToString());
                GAINadj = 0;
                OFFSETadj = 0;

                // Type R reference points −20 and 20 with ADC gain 16; the words go into bytes 4
                // and 5.
                berechnung_mV(-20, 20, messwert_M1, messwert_M2, 16, ref GAINadj, ref OFFSETadj);

                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + GAINadj.ToString() + " und OFFSETadj: " + OFFSETadj.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));



                /*Byte konventierung für schreibe auf DatastorageIndexe*/
                tmp_GAINadj = BitConverter.GetBytes(GAINadj);
                Array.Reverse(tmp_GAINadj);

                tmp_OFFSETadj = BitConverter.GetBytes(OFFSETadj);
                Array.Reverse(tmp_OFFSETadj);


                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + tmp_GAINadj.ToString() + " und OFFSETadj: " + tmp_OFFSETadj.ToString());


                neuer_wert_R[4] = tmp_GAINadj[0];
                neuer_wert_R[5] = tmp_GAINadj[1];

                neuer_wert_mV_offset[4] = tmp_OFFSETadj[0];
                neuer_wert_mV_offset[5] = tmp_OFFSETadj[1];

                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(neuer_wert_R));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(neuer_wert_mV_offset));


                /*Speicherung der Messwerte im Factorymodus ins EEPROM*/
                pruef_index = 42;

                Hauptfenster.add_debug_log("Speichern der Offset-Werte in 0x63");
                // Offsets go to 0x63 first, gains to 0x66 second, then the commit; each write's
                // bool is recorded under indices 42, 43 and 44.
                bool geschrieben = prf_allg.write_io_link(0x63, 0, neuer_wert_mV_offset);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, geschrieben, ""));
                pruef_index++;


                Hauptfenster.add_debug_log("Speichern der Gain-Werte in 0x66");
                geschrieben = prf_allg.write_io_link(0x66, 0, neuer_wert_R);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, geschrieben, ""));
                pruef_index++;


                Hauptfenster.add_debug_log("Im Eeprom sichern");
                /*Im EEPROM sichern*/
                byte[] speichern = { 0xA5 };
                geschrieben = prf_allg.write_io_link(0x61, 0, speichern);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, geschrieben, ""));

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Speicherung durchgeführt ist.");

                // The commit wait uses tolerance entry 44, and prf_allg is reset before the result
                // list is checked.
                prf_allg.pruefung_reset();


                foreach (bool item in erg_list)
                {
                    if (item == false)
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Two-point linear correction: each raw count is negated, divided by adc_gain and scaled;
        /// GAIN is the slope from measured to reference and OFFSET the reference at point 1 minus
        /// the scaled reading. Returns false without touching the ref values when GAIN lies outside
        /// the open band 0.99 to 1.01.
        /// </summary>
        bool berechnung_Ohm(int Messpunkt1, int Messpunkt2, int raw_value1, int raw_value2, int adc_gain, ref ushort GAINadj, ref short OFFSETadj)
        {


            // −raw_value1 / adc_gain is an int division, truncating toward zero before the double
            // scale applies; with adc_gain 1 the count passes unchanged, and raw −208671 gives
            // 208671 × 0.00047922… ≈ 100.0.
            double AdcWert1 = -raw_value1 / adc_gain * 0.0004792213439941406;
            double AdcWert2 = -raw_value2 / adc_gain * 0.0004792213439941406;

            Hauptfenster.add_debug_log("berechnung: Messpunkt1: " + Messpunkt1.ToString() + " Messwert1: " + AdcWert1.ToString() + " Messpunkt2: " + Messpunkt2.ToString() + " Messwert2: " + AdcWert2.ToString());


            // Example: readings 99.9 and 1299.1 for references 100 and 1300 give GAIN 1200 /
            // 1199.2 ≈ 1.000667 and OFFSET 100 − 99.9 × 1.000667 ≈ 0.0334.
            double GAIN = (Messpunkt2 - Messpunkt1) / (AdcWert2 - AdcWert1);
            double OFFSET = Messpunkt1 - (AdcWert1 * GAIN);

            // Equal readings give an infinite GAIN, which also fails this band test and returns
            // false.
            if (GAIN >= 1.01 || GAIN <= 0.99)
                return false;

            Hauptfenster.add_debug_log("berechnung: GAIN: " + GAIN.ToString() + " OFFSET: " + OFFSET.ToString());


            // Encodes GAIN as 0.99 + GAINadj / 3276800, so 0.99 maps to 0 and 1.00 maps to 32768.
            // GAIN 1.001 gives about 36048. Convert.ToUInt16 rounds; a GAIN outside 0.99 to 1.01
            // has already returned false above.
            GAINadj = Convert.ToUInt16((GAIN - 0.99) * 100 * 32768);  //   Gain - 0.99 / 0.01 * 32768
            // For the example above GAINadj is about 34954 and OFFSETadj 33; an OFFSET beyond
            // about ±32.767 makes Convert.ToInt16 throw OverflowException, which the calibration
            // step catches.
            OFFSETadj = Convert.ToInt16(OFFSET * 1000);


            Hauptfenster.add_debug_log("berechnung: GAINadj: " + GAINadj.ToString() + " OFFSETadj: " + OFFSETadj.ToString());
            return true;
        }

        /// <summary>
        /// Same two-point calculation with a smaller count scale for the millivolt ranges; the
        /// result is in the units of Messpunkt1 and Messpunkt2.
        /// </summary>
        bool berechnung_mV(int Messpunkt1, int Messpunkt2, int raw_value1, int raw_value2, int adc_gain, ref ushort GAINadj, ref short OFFSETadj)
        {

            // Example with adc_gain 8: raw 447000 becomes −447000 / 8 = −55875, times 0.00014305…
            // ≈ −7.993; raw −4192000 becomes 524000, ≈ 74.959.
            double AdcWert1 = -raw_value1 / adc_gain * 0.0001430511474609375;
            double AdcWert2 = -raw_value2 / adc_gain * 0.0001430511474609375;


            Hauptfenster.add_debug_log("berechnung: Messpunkt1: " + Messpunkt1.ToString() + " Messwert1: " + AdcWert1.ToString() + " Messpunkt2: " + Messpunkt2.ToString() + " Messwert2: " + AdcWert2.ToString());


            // With those readings and references −8 and 75, GAIN = 83 / 82.952 ≈ 1.00058 and
            // OFFSET = −8 + 7.993 × 1.00058 ≈ −0.0024.
            double GAIN = (Messpunkt2 - Messpunkt1) / (AdcWert2 - AdcWert1);
            double OFFSET = Messpunkt1 - (AdcWert1 * GAIN);

            if (GAIN >= 1.01 || GAIN <= 0.99)
                return false;

            Hauptfenster.add_debug_log("berechnung: GAIN: " + GAIN.ToString() + " OFFSET: " + OFFSET.ToString());


            // Same 0.99 + n / 3276800 encoding and the same range check as the resistance range.
            GAINadj = Convert.ToUInt16((GAIN - 0.99) * 100 * 32768);  //   Gain - 0.99 / 0.01 * 32768
            // For that example GAINadj is about 34670 and OFFSETadj −2.
            OFFSETadj = Convert.ToInt16(OFFSET * 1000);


            Hauptfenster.add_debug_log("berechnung: GAINadj: " + GAINadj.ToString() + " OFFSETadj: " + OFFSETadj.ToString());
            return true;
        }




        bool pruefung_9_0_0_Check_Kalibrierung(bool einzelschritt)
        {
            // Checks calibration against fixed reference points: two resistance points, the 0x47
            // modes 0x02, 0x01 and 0x00, and negative and positive voltage points for types E and
            // R. Readings and reference-minus-reading deviations are recorded under indices 45 to
            // 70; the last records the 0x44 byte read after a device reset.
            int pruef_index = 45;
            System.Windows.Forms.ListViewItem lvItem = new ListViewItem();

            /*Zu prüfenden Kanal mit Netzteil verbinden*/
            double spg = prf_allg.get_paramter(33);
            double strom = prf_allg.get_paramter(34);
            Hauptfenster.add_debug_log("pruefung_8_0_0_Kalibrierung: Setze Spannung:" + strom.ToString() + " und Strom:" + spg.ToString());
            // Parameter 34 reaches setSpannung and parameter 33 setStrom, as in the other steps.
            gerate.dev_netzteil.setSpannung(strom, 0);
            gerate.dev_netzteil.setStrom(spg, 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string matrix = "";
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref matrix);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling_plus(2, true);

            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            gerate.dev_netzteil.PowerOn(0);
            
            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);
            try
            {
                double dummy1 = 0;

                List<bool> erg_list = new List<bool>();

                /*Widerstandsmessung Messpunkt 1*/
                set_speise_ohm(true);
                prf_allg.set_relais_2_4(true);
                // Point 1 from the calibrator at parameter 51 or the 100 Ohm relay; the reference
                // temperature below differs with the source.
                if (Hauptfenster.use_relais_for_ohm == false)
                {
                    gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(51));
                    gerate.dev_kalibrator.setOutputEnable();
                }
                else
                {
                    prf_allg.set_relais_100Ohm(true);
                }
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");


                pruef_index++;

                Hauptfenster.add_debug_log("Umschalten auf externe Vergleichsstelle");
                byte[] input = new byte[] { 0x02 };
                prf_allg.write_io_link(0x47, 0, input);

                input = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x47, 0, ref input);
                // Mode byte read back from 0x47 is recorded under index 46.
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, input[0], ""));

                pruef_index++;




                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                pruef_index++;

                // Index 48 records reference minus reading: −30 °C with the calibrator, 0 °C with
                // the relay. A calibrator reading of −29.6 gives −0.4.
                if (Hauptfenster.use_relais_for_ohm == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, -30 - dummy1, "°C"));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0 - dummy1, "°C"));
                pruef_index++;

                /*Widerstandsmessung Messpunkt 2*/
                set_speise_ohm(true);
                prf_allg.set_relais_2_4(true);
                // Point 2 from parameter 52 or the 120 Ohm relay; set_speise_ohm(true) just
                // disabled the calibrator, hence the enable.
                if (Hauptfenster.use_relais_for_ohm == false)
                {
                    gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(52));
                    gerate.dev_kalibrator.setOutputEnable();
                }
                else
                {
                    prf_allg.set_relais_120Ohm(true);
                }
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");

                pruef_index++;



                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                set_speise_ohm(false);
                pruef_index++;


                // Index 51: reference 90 °C with the calibrator, 51.6 °C with the relay; a reading
                // of 89.7 gives 0.3.
                if (Hauptfenster.use_relais_for_ohm == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 90 - dummy1, "°C"));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 51.6 - dummy1, "°C"));
                prf_allg.set_relais_2_4(true);

                pruef_index++;
                Hauptfenster.add_debug_log("Umschalten auf interne Vergleichsstelle");
                input = new byte[] { 0x01 };
                // 0x01 selects the mode the log calls internal reference junction; read-back is
                // index 52 and the temperature index 53, recorded without a reference value.
                prf_allg.write_io_link(0x47, 0, input);

                input = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x47, 0, ref input);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, input[0], ""));
                pruef_index++;


                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                pruef_index++;

                Hauptfenster.add_debug_log("Umschalten auf keine Vergleichsstelle");
                // 0x00, no reference junction, read back as index 54 before the voltage points.
                input = new byte[] { 0x00 };
                prf_allg.write_io_link(0x47, 0, input);

                input = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x47, 0, ref input);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, input[0], ""));

                pruef_index++;


                /*Spannungsmessung Typ E negativ*/
                set_speise_spannung(true, true);


                prf_allg.set_relais_2_4(false);
                // Parameter 53 divided by −1000 with reversed wiring; relay 2_4 is released before
                // the level is set.
                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(53)/ -1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                gerate.dev_kalibrator.setOutputEnable();
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");

                pruef_index++;


                /*Via IO-Link Port Typmessung aktivieren*/

                Hauptfenster.add_debug_log("Umschalten auf Type E");
                // 0x0E selects type E under index 56; the reading follows as index 57.
                byte[] switch_0x1D = { 0x0E };
                double tmp = prf_allg.switch_mode(switch_0x1D, prf_allg.get_toleranz(pruef_index).Item4, 3);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, tmp, ""));

                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));


                set_speise_spannung(false, false);
                pruef_index++;
                // Deviation from the −190 °C reference of the negative type E point: a reading of
                // −189.5 gives −0.5.
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, -190 - dummy1, "°C"));
                pruef_index++;



                /*Spannungsmessung Typ E positiv*/
                set_speise_spannung(true, false);

                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(54) / 1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                gerate.dev_kalibrator.setOutputEnable();
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");


                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                set_speise_spannung(false, false);

                pruef_index++;
                // Type E positive point: deviation from 990 °C.
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 990 - dummy1, "°C"));
                pruef_index++;


                /*Spannungsmessung Typ R negativ*/
                set_speise_spannung(true, true);


                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(55)/ -1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                gerate.dev_kalibrator.setOutputEnable();
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");

                pruef_index++;


                /*Via IO-Link Port Typmessung aktivieren*/

                Hauptfenster.add_debug_log("Umschalten auf Type R");
                byte[] switch1_0x1F = { 0x0F };
                tmp = prf_allg.switch_mode(switch1_0x1F, prf_allg.get_toleranz(pruef_index).Item4, 3);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, tmp, ""));
                // After switch_mode the same 0x0F byte is also written to 0x44 directly; index 70
                // later records the first byte of 0x44 after a reset.
                prf_allg.write_io_link(0x44, 0, switch1_0x1F);
                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                set_speise_spannung(false, false);

                pruef_index++;
                // Type R negative reference −45 °C; the positive point below uses 1760 °C.
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, -45 - dummy1, "°C"));
                pruef_index++;



                /*Spannungsmessung Typ R positiv*/
                set_speise_spannung(true, false);


                gerate.dev_kalibrator.setSpannungAusgang(prf_allg.get_paramter(56) / 1000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                gerate.dev_kalibrator.setOutputEnable();
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "");


                pruef_index++;

                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " bis Messung startet.");
                dummy1 = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, dummy1, "°C"));
                set_speise_spannung(false, false);

                pruef_index++;
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 1760 - dummy1, "°C"));
                pruef_index++;

                // Reset with the third option and a ready wait, recorded as index 69 true.
                prf_allg.reset_device(false, false, true);
                prf_allg.wait_IO_Link_ready(3000);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, " Warten bis bereit.");
                pruef_index++;


                byte[] input1 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x44, 0, ref input1);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, input1[0], ""));

                prf_allg.pruefung_reset();
                // Results are inspected only after prf_allg is reset, so the hardware is released
                // on the normal path whichever result failed.
                foreach (bool item in erg_list)
                {
                    if (item == false)
                    {
                        return false;
                    }
                }

            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

    }
}
