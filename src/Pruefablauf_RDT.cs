/*
 * Runs the production test of a resistance-input temperature module on a test rack. It switches a
 * crosspoint matrix, two supply channels and a resistance calibrator, and it talks to the module
 * through an IO-Link master. Each public pruefgruppe_* method marks a row in the UI, checks the
 * rack through aux_geraete_status, runs one or more private pruefung_* steps and then rewrites the
 * row with the final status. Every step hands its values to prf_allg.add_pruefergebnis and treats
 * the bool that comes back as pass or fail. The steps share the rack through the gerate field, and
 * the matrix is reset only on single-step runs, so in a group run each step builds on the wiring
 * the previous one left. Calibration turns raw ADC counts taken at two resistances per range into
 * gain and offset words and stores them in the module. The check step then reads temperatures back
 * and compares them with expected values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using IO_Adapter;
using DeviceLib;
using System.Threading;
using System.Net.NetworkInformation;
using Pruefsystem.Editoren.artikel;
using Pruefsystem.Global;
using Pruefsystem;
using System.Net.Mail;
using System.Net.Sockets;


namespace Pruefsystem
{
    /// <summary>
    /// Holds the context of one test run: the main window for logging and run flags, prf_allg for
    /// parameters, tolerance entries and result recording, the rack devices in gerate, and the
    /// chosen article. Constructing an instance resets the rack straight away through pruef_init.
    /// </summary>
    class Pruefablauf_rdt
    {
        
        /// <summary>
        /// The main window. Steps write to its debug log and read the run flags ignore_error, FT,
        /// HFT and TSM_IgnorLED from it. get_modul_diag also fills its modul_infos_* fields.
        /// </summary>
        frm_pruefsystem Hauptfenster;
        /// <summary>
        /// Shared helper that supplies parameters through get_paramter and tolerance entries
        /// through get_toleranz, whose Item4 every step uses as a delay in milliseconds. It also
        /// records results and performs common module actions such as factory mode, reset, waiting
        /// for IO-Link ready and the LED checks.
        /// </summary>
        pruefungen_allg prf_allg;
        str_geraete_schrank gerate;
        /// <summary>
        /// Created together with the instance but bound to the IO-Link master only in pruef_init.
        /// Its istEntriegelt query gives the factory-mode state that the factory, calibration and
        /// store steps read back or log.
        /// </summary>
        cls_ValdalioIOLinkDevice ioLinkdevice = new cls_ValdalioIOLinkDevice();
       
        /// <summary>
        /// The chosen article. Its modul_type decides whether schreibe_moduldaten writes data and
        /// whether get_modul_diag runs the second product-name check.
        /// </summary>
        str_artikel artikel_gewaehlt;

        /// <summary>
        /// The fields are assigned before pruef_init runs, because that method logs through
        /// Hauptfenster and resets the devices in gerate. Its bool result is dropped here, so a
        /// failed init shows up only as a log line and a message box.
        /// </summary>
        public Pruefablauf_rdt(frm_pruefsystem Hauptfenster, pruefungen_allg prf_allg, str_geraete_schrank gerate,str_artikel artikel_gewaehlt)
        {
            this.prf_allg = prf_allg;
            this.gerate = gerate;
            this.Hauptfenster = Hauptfenster;
            this.artikel_gewaehlt = artikel_gewaehlt;
            Hauptfenster.add_debug_log("Pruefablauf_std_in_out INIT");
            pruef_init();
        }

        /// <summary>
        /// Keeps the module type in step in two places, this instance's article and prf_allg. The
        /// RTD type checks in get_modul_diag and schreibe_moduldaten read it from artikel_gewaehlt.
        /// </summary>
        public void set_modultype(int modultyp)
        {
            Hauptfenster.add_debug_log("Stelle Modultype um: " + modultyp.ToString());
            artikel_gewaehlt.modul_type = modultyp;
            prf_allg.set_modultype(modultyp);
        }

/// <summary>
/// Puts supply minus (point 126) and IO-Link master minus (point 187) together on matrix bus 1. Two
/// points closed on the same bus are joined, as the log line's wording shows.
/// </summary>
private void set_power_master_ground(int y1,bool set)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(-),126 mit IOMaster(-),187 ");
            gerate.dev_matrix.Set_Corsspoint(1, 126, set);
            gerate.dev_matrix.Set_Corsspoint(1, 187, set);
        }

        /// <summary>
        /// Puts supply plus (125) and the module's first input pin (190) on bus y1. Every caller in
        /// this class passes 2 as y1.
        /// </summary>
        private void set_power_master_pruefling(int y1,int y2, bool set)
        {
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 ");
            gerate.dev_matrix.Set_Corsspoint(y1, 125, set);
            gerate.dev_matrix.Set_Corsspoint(y1, 190, set);
        }
        /// <summary>
        /// set switches all four crosspoints on or off.
        /// </summary>
        private void set_ext_power_master(int y_gnd, int y_vcc, bool set)
        {
            // Minus goes on bus y_gnd and plus goes on bus y_vcc. pruefung_6 passes buses 1 and 2,
            // which puts master plus (186) on the same bus as supply 1 plus. That step then adds
            // supply 2 minus to that bus as well.
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(-),126 mit IOMaster(-),187 über Schine: "+y_gnd.ToString());
            gerate.dev_matrix.Set_Corsspoint(y_gnd, 126,set);
            gerate.dev_matrix.Set_Corsspoint(y_gnd, 187, set);

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + " Netzteil(+),125 mit IOMaster(+),186 über Schine: " + y_vcc.ToString());
            gerate.dev_matrix.Set_Corsspoint(y_vcc, 125, set);
            gerate.dev_matrix.Set_Corsspoint(y_vcc, 186, set);
        }



        /// <summary>
        /// Connects the meter's voltage inputs across module pins 24 and 23 through buses 5 and 6,
        /// with points 61 and 63 on those buses too. Buses 5 and 6 are also used by
        /// set_speise_spannung and by the two-argument set_speise_ohm. Closing this routing
        /// together with either of them would put all their points on the same buses.
        /// </summary>
        private void set_messe_spannung(bool set)
        {

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Multimert(V+),122 auf  Pruefling(OutPin4),24");
            gerate.dev_matrix.Set_Corsspoint(5, 24, set);
            gerate.dev_matrix.Set_Corsspoint(5, 122, set);
            gerate.dev_matrix.Set_Corsspoint(5, 61, set);

            Hauptfenster.add_debug_log("Verbinde Multimert(V-),123 auf  Pruefling(OutPin3),23");
            gerate.dev_matrix.Set_Corsspoint(6, 23, set);
            gerate.dev_matrix.Set_Corsspoint(6, 123, set);
            gerate.dev_matrix.Set_Corsspoint(6, 63, set);
        }

        /// <summary>
        /// Routes the meter's current input in series. Pin 24 and point 62 share bus 5, point 64
        /// and meter input 121 share bus 6, and pin 23 and meter return 124 share bus 7. The log
        /// names the part between points 62 and 64.
        /// </summary>
        private void set_messe_strom(bool set)
        {

            Hauptfenster.add_debug_log("Verbinde="+set.ToString()+"  Multimert(I+),121 auf  Pruefling(OutPin4),24 und dazwischen R500,62,64");
            gerate.dev_matrix.Set_Corsspoint(5, 24, set);
            gerate.dev_matrix.Set_Corsspoint(5, 62, set);
            gerate.dev_matrix.Set_Corsspoint(6, 64, set);
            gerate.dev_matrix.Set_Corsspoint(6, 121, set);

            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Multimert(I-),124 auf  Pruefling(OutPin3),23");
            gerate.dev_matrix.Set_Corsspoint(7, 23, set);
            gerate.dev_matrix.Set_Corsspoint(7, 124, set);
        }

        /// <summary>
        /// Disables the calibrator output and waits 100 ms. It then opens all eight crosspoints of
        /// both polarities before closing the requested pair, so switching polarity never leaves
        /// 130 and 131 on a bus with both pins 22 and 24. With set false the method only opens
        /// everything. The output stays disabled afterwards.
        /// </summary>
        private void set_speise_spannung(bool set,bool verpolt)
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
            // Reversed wiring: 130 goes on bus 5 with pin 24, and 131 goes on bus 6 with pin 22.
            // The else branch swaps the two pins.
            if (verpolt == true)
            {
                Hauptfenster.add_debug_log("Verbinde="+set.ToString()+ "  Martel(U+),130 auf  Pruefling (Pin4),24");
                gerate.dev_matrix.Set_Corsspoint(5, 130, set);
                gerate.dev_matrix.Set_Corsspoint(5, 24, set);
           
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(U-),131 auf  Pruefling (Pin2),22");
                gerate.dev_matrix.Set_Corsspoint(6, 131, set);
                gerate.dev_matrix.Set_Corsspoint(6, 22, set);
            }
            else
            {
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(U+),130 auf  Pruefling (Pin2),22");
                gerate.dev_matrix.Set_Corsspoint(5, 130, set);
                gerate.dev_matrix.Set_Corsspoint(5, 22, set);
           
                Hauptfenster.add_debug_log("Verbinde="+set.ToString()+ "  Martel(U-),131 auf  Pruefling (Pin4),24");
                gerate.dev_matrix.Set_Corsspoint(6, 131, set);
                gerate.dev_matrix.Set_Corsspoint(6, 24, set);
            }
       
        }

        /// <summary>
        /// Two-wire routing puts calibrator point 136 with pin 21 on bus 5 and point 137 with pin
        /// 23 on bus 6. With vier, it adds 138 with pin 22 on bus 7 and 139 with pin 24 on bus 8.
        /// The calibrator output is disabled first and stays disabled.
        /// </summary>
        private void set_speise_ohm(bool set,bool vier)
        {
            gerate.dev_kalibrator.setOutputDisable();
            Thread.Sleep(100);
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(R+),136 auf  Pruefling (Pin1),21");
            gerate.dev_matrix.Set_Corsspoint(5, 136, set);
            gerate.dev_matrix.Set_Corsspoint(5, 21, set);
         
            Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(R-),137 auf  Pruefling (Pin3),23");
            gerate.dev_matrix.Set_Corsspoint(6, 137, set);
            gerate.dev_matrix.Set_Corsspoint(6, 23, set);
            if (vier == true)
            {
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(R+),138 auf  Pruefling (Pin2),22");
                gerate.dev_matrix.Set_Corsspoint(7, 138, set);
                gerate.dev_matrix.Set_Corsspoint(7, 22, set);
           
                Hauptfenster.add_debug_log("Verbinde=" + set.ToString() + "  Martel(R-),139 auf  Pruefling (Pin4),24");
                gerate.dev_matrix.Set_Corsspoint(8, 139, set);
                gerate.dev_matrix.Set_Corsspoint(8, 24, set);
            }
            // Opening always clears buses 7 and 8 as well, so set_speise_ohm(false, false) also
            // removes a four-wire routing even though vier is false.
            if (set == false)
            {
                Hauptfenster.add_debug_log("Verbinde=" + false.ToString() + "  Martel(R+),138 auf  Pruefling (Pin2),22");
                gerate.dev_matrix.Set_Corsspoint(7, 138, false);
                gerate.dev_matrix.Set_Corsspoint(7, 22, false);
       
                Hauptfenster.add_debug_log("Verbinde=" + false.ToString() + "  Martel(R-),139 auf  Pruefling (Pin4),24");
                gerate.dev_matrix.Set_Corsspoint(8, 139, false);
                gerate.dev_matrix.Set_Corsspoint(8, 24, false);
            }
        }

        /// <summary>
        /// Switches each of the four pins on its own bus, 4 to 7, so a step can open one lead at a
        /// time. (true, true, false, false) is two-wire, all true is four-wire, (false, true, true,
        /// true) opens pin 1, and (true, true, true, false) opens pin 4. These are different buses
        /// from the two-argument overload, which uses 5 to 8. The calibrator output is disabled
        /// first and stays off until a caller enables it.
        /// </summary>
        private void set_speise_ohm(bool set_pin1, bool set_pin3,bool set_vierleiter_pin2,bool set_vierleiter_pin4)
        {
            // The calibrator output is off while the crosspoints change, and the 100 ms pause
            // comes before the first switch. Callers that need the resistance afterwards call
            // setOutputEnable again.
            gerate.dev_kalibrator.setOutputDisable();
            Thread.Sleep(100);
            Hauptfenster.add_debug_log("Verbinde=" + set_pin1.ToString() + "  Martel(R+),136 auf  Pruefling (Pin1),21");
            gerate.dev_matrix.Set_Corsspoint(4, 136, set_pin1);
            gerate.dev_matrix.Set_Corsspoint(4, 21, set_pin1);

            Hauptfenster.add_debug_log("Verbinde=" + set_pin3.ToString() + "  Martel(R-),137 auf  Pruefling (Pin3),23");
            gerate.dev_matrix.Set_Corsspoint(5, 137, set_pin3);
            gerate.dev_matrix.Set_Corsspoint(5, 23, set_pin3);

            Hauptfenster.add_debug_log("Verbinde=" + set_vierleiter_pin2.ToString() + "  Martel(R+),138 auf  Pruefling (Pin2),22");
            gerate.dev_matrix.Set_Corsspoint(6, 138, set_vierleiter_pin2);
            gerate.dev_matrix.Set_Corsspoint(6, 22, set_vierleiter_pin2);

            Hauptfenster.add_debug_log("Verbinde=" + set_vierleiter_pin4.ToString() + "  Martel(R-),139 auf  Pruefling (Pin4),24");
            gerate.dev_matrix.Set_Corsspoint(7, 139, set_vierleiter_pin4);
            gerate.dev_matrix.Set_Corsspoint(7, 24, set_vierleiter_pin4);
        }

        /// <summary>
        /// Writes two blocks to IO-Link indices 0x65 and 0x62, commits them by writing 0xA5 to
        /// index 0x61, and then resets the module. Both arrays are reversed in place before
        /// writing, so the caller's arrays come back reversed. It returns false only if a read,
        /// write or the delay inside the try throws. The 2.5 s wait and the reset follow the try,
        /// so exceptions from them reach the caller.
        /// </summary>
        private bool Io_link_speichern_abgleich(int pruefindex, byte[] daten_0x65, byte[] daten_0x62, int index_x65, int index_x62)
        {
            try
            {
                // The factory-mode state is only logged; the writes below go ahead whatever it is.
                bool factory = ioLinkdevice.istEntriegelt(gerate.dev_IOlink);
                Hauptfenster.add_debug_log("Faktorymodus: " + factory.ToString());

                Hauptfenster.add_debug_log("Lese Alte werte");
                // rcv_a is passed by ref to both reads. Its content is logged after each read, and
                // the second read can overwrite or replace what the first one left.
                byte[] rcv_a = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x65, 0, ref rcv_a);
                Hauptfenster.add_debug_log("Alte werte: " + BitConverter.ToString(rcv_a));
                gerate.dev_IOlink.ReadDeviceData(0x62, 0, ref rcv_a);
                Hauptfenster.add_debug_log("Alte werte: " + BitConverter.ToString(rcv_a));


                // Reversal flips the byte order before sending, so {0x01, 0x02} goes out as {0x02,
                // 0x01}.
                Array.Reverse(daten_0x65);
                gerate.dev_IOlink.WriteDeviceData(0x65, index_x65, daten_0x65);
                Array.Reverse(daten_0x62);

                gerate.dev_IOlink.WriteDeviceData(0x62, index_x62, daten_0x62);

                Hauptfenster.add_debug_log("Speichern");
                // The tolerance entry's Item4 is a millisecond delay, because Thread.Sleep takes
                // milliseconds. It separates the data writes from the commit.
                Thread.Sleep(prf_allg.get_toleranz(pruefindex).Item4);
                byte[] daten = new byte[1];
                // 0xA5 on index 0x61 is the same commit write that schreibe_moduldaten and
                // pruefung_8 send after writing their data.
                daten[0] = 0xA5;
                gerate.dev_IOlink.WriteDeviceData(0x61, 0, daten);
                Hauptfenster.add_debug_log("Neustarten.....");
            }
            catch
            {
                return false;
            }


            // Waits 2.5 s, then calls reset_device with the argument set (true, false, false, 2,
            // 4). The log marks this as the restart.
            prf_allg.warten(2500, " bis Speicherung durchgeführt ist.");
            prf_allg.reset_device(true, false, false, 2, 4);
            Hauptfenster.add_debug_log(".....Neustarten Fertig");




            return true;
        }




        /// <summary>
        /// Runs the nominal current step first and the reduced-voltage step only if the first one
        /// passed, because &amp;&amp; stops at the first false. The row is removed and added again
        /// with its final status so the list shows the latest state. 'Gerätefehler' means
        /// aktu_geraete_status returned false and no step ran.
        /// </summary>
        public bool pruefgruppe_Versorgung()
        {
            // One ListViewItem serves the whole group. It is first added as 'Bearbeitung' on
            // yellow and then replaced by the final status.
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = "Versorgung";
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_0_1_0_Stromaufnahme_norm() && pruefung_0_0_0_Stromaufnahme_unter(false))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    // SubItems holds the item text as its first entry, so Clear empties the text
                    // as well. That is why Text is set again before the status subitem is added.
                    pruef.SubItems.Clear();
                    pruef.Text = "Versorgung";
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Versorgung";
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = "Versorgung";
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
            }
                return false;
        }

        /// <summary>
        /// Opens factory mode, checks the LEDs and closes factory mode, in that order. A failing
        /// step stops the chain, so after an LED failure Factory_close does not run.
        /// </summary>
        public bool pruefgruppe_LED()
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = "LED";
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_5_0_0_Factory_open(false) && pruefung_5_1_x_Leds(false) && pruefung_5_2_0_Factory_close(false))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "LED";
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "LED";
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = "LED";
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }

        /// <summary>
        /// Uses the same row handling around schreibe_moduldaten, which also commits, closes
        /// factory mode and resets the module. title labels the row, and einzelschritt is passed on
        /// to decide whether the matrix is reset first.
        /// </summary>
        public bool pruefgruppe_Praegung(String title,bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = title;
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (schreibe_moduldaten(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = title;
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }



        /// <summary>
        /// Uses the same row handling around pruefung_4_0_0_Temperaturmessung, passing
        /// einzelschritt on unchanged.
        /// </summary>
        public bool pruefgruppe_Temperatur(String title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = title;
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_4_0_0_Temperaturmessung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = title;
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }

        /// <summary>
        /// Uses the same row handling around pruefung_6_0_0_Spannungsüberwachung. That step calls
        /// prf_allg.pruefung_reset itself before it returns.
        /// </summary>
        public bool pruefgruppe_Spannungsüberwachung(String title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = title;
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_6_0_0_Spannungsüberwachung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = title;
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }

        /// <summary>
        /// Uses the same row handling around pruefung_7_0_0_Bootloader. When TSM_IgnorLED is
        /// checked that step returns true without testing, so the row still shows 'abgeschlossen'.
        /// </summary>
        public bool pruefgruppe_Bootloader(String title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = title;
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_7_0_0_Bootloader(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = title;
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }

        /// <summary>
        /// Uses the same row handling around pruefung_8_0_0_Kalibrierung, which writes the gain and
        /// offset blocks into the module. pruefgruppe_Check_Kalibrierung is the matching read-back.
        /// </summary>
        public bool pruefgruppe_Kalibrierung(String title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = title;
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_8_0_0_Kalibrierung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = title;
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }

        /// <summary>
        /// Runs pruefung_9_0_0_Check_Kalibrierung. That step reads temperatures at the check
        /// resistances and records how far each one deviates from its expected value.
        /// </summary>
        public bool pruefgruppe_Check_Kalibrierung(String title, bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = title;
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (pruefung_9_0_0_Check_Kalibrierung(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = title;
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = title;
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }


        /// <summary>
        /// Calls schreibe_moduldaten_ohne_Factory. Unlike pruefgruppe_Praegung, no factory-mode
        /// change, commit or reset happens in this class, and the row reflects the bool from
        /// prf_allg.write_moduldata_SpecificTag.
        /// </summary>
        public bool pruefgruppe_data_ohne_factory_mode(bool einzelschritt)
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = "Daten ohne Factorymode";
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (schreibe_moduldaten_ohne_Factory(einzelschritt))
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Daten ohne Factorymode";
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Daten ohne Factorymode";
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = "Daten ohne Factorymode";
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }





        /// <summary>
        /// Uses the same row handling around get_modul_diag. That check can write module data
        /// itself when the product name fails its test.
        /// </summary>
        public bool pruefgruppe_modul_diag()
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = "Modul Diagnose";
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (get_modul_diag())
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Modul Diagnose";
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Modul Diagnose";
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = "Modul Diagnose";
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }

        /// <summary>
        /// Delegates to prf_allg.werkseinstellungen. The only rack work here is the device status
        /// check.
        /// </summary>
        public bool pruefgruppe_modul_reset()
        {
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            pruef.Text = "Modul Werkseinstellungen";
            pruef.SubItems.Add("Bearbeitung");
            pruef.BackColor = System.Drawing.Color.Yellow;
            prf_allg.pruefgruppe_add(pruef);

            if (Hauptfenster.aktu_geraete_status(true))
            {
                if (prf_allg.werkseinstellungen())
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Modul Werkseinstellungen";
                    pruef.SubItems.Add("abgeschlossen");
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.pruefgruppe_add(pruef);
                    return true;
                }
                else
                {
                    prf_allg.pruefgruppe_remove(pruef);
                    pruef.SubItems.Clear();
                    pruef.Text = "Modul Werkseinstellungen";
                    pruef.SubItems.Add("Fehler");
                    pruef.BackColor = System.Drawing.Color.Red;
                    prf_allg.pruefgruppe_add(pruef);
                    return false;
                }
            }
            else
            {
                prf_allg.pruefgruppe_remove(pruef);
                pruef.SubItems.Clear();
                pruef.Text = "Modul Werkseinstellungen";
                pruef.SubItems.Add("Gerätefehler");
                pruef.BackColor = System.Drawing.Color.Red;
                prf_allg.pruefgruppe_add(pruef);
                return false;
            }
        }







        /// <summary>
        /// Resets the supplies and the matrix, reconnects the IO-Link master with a 1 s gap, and
        /// binds ioLinkdevice to it. Failures of the reconnect or of the binding are swallowed, so
        /// the run can still start. Only a failing supply or matrix reset reaches the outer catch,
        /// which resets the test state, logs, shows a message box and returns false.
        /// </summary>
        public bool pruef_init()
        {
            try
            {
                Hauptfenster.add_debug_log("Pruefsystem pruef_init");
                Hauptfenster.add_debug_log("pruef_init: Netzteile Reset");
                gerate.dev_netzteil.Reset();
                Hauptfenster.add_debug_log("pruef_init: matrix Reset");
                gerate.dev_matrix.Reset();

                Hauptfenster.add_debug_log("pruef_init: IOLink Master Reset");
                try
                {
                    gerate.dev_IOlink.Disconnect();
                    Thread.Sleep(1000);
                    gerate.dev_IOlink.Connect();
                }
                catch
                {

                }

                try
                {
                    Hauptfenster.add_debug_log("pruef_init: ioLinkdevice Init");
                    ioLinkdevice.Init(gerate.dev_IOlink);
                }
                catch
                {
                }
                Hauptfenster.add_debug_log("pruef_init: OK!");
                return true;
            }
            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                Hauptfenster.add_debug_log("Fehler in Funktion: pruef_init Meldung: \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: pruef_init Meldung: \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;    
            } 
        }

       
        /// <summary>
        /// Reads the first two bytes as a big-endian signed 16-bit value. The high byte is cast to
        /// sbyte so its sign extends, then shifted up and OR-ed with the low byte. For example,
        /// {0xFF, 0x38} gives -1 &lt;&lt; 8 = -256, and OR 0x38 gives -200, while {0x01, 0x2C}
        /// gives 300. Later bytes are ignored, and an array shorter than two bytes throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static int IntFromArray(byte[] value)
        {

            int i = (sbyte)value[0];
            i = i << 8;
            i = i | value[1]; ;
            return i;
        }

        #region ANALOGEIGNGANGSMODUL

        /// <summary>
        /// Scales a signed count by a fixed divisor, so 27648 gives 10.0 and -27648 gives -10.0.
        /// The byte[] overloads in this region first decode their input with IntFromArray.
        /// </summary>
        public static double get_AnalogFromS7_U_Bi(int value)
        {
            return (value) / 2764.8;
        }
        public static double get_AnalogFromS7_U_Bi(byte[] value)
        {
            return get_AnalogFromS7_U_Bi(IntFromArray(value));
        }
        /// <summary>
        /// The inverse of the conversion above, truncated toward zero by the int cast. 5.0 gives
        /// 13824, and 0.0003 gives 0.
        /// </summary>
        public static int get_S7FromAnalog_U_Bi(double value)
        {
            return (int)(value * 2764.8);
        }


        /// <summary>
        /// Same scaling with divisor 2730.58333, so 27306 counts give about 10.0.
        /// </summary>
        public static double get_AnalogFromS7_U_Uni(int value)
        {
            return (value) / 2730.58333;
        }
        public static double get_AnalogFromS7_U_Uni(byte[] value)
        {
            return get_AnalogFromS7_U_Uni(IntFromArray(value));
        }
        static int get_S7FromAnalog_U_Uni(double value)
        {
            return (int)(value * 2730.58333);
        }


        /// <summary>
        /// Divisor 1382.4, so 27648 counts give 20.0 and 13824 give 10.0.
        /// </summary>
        public static double get_AnalogFromS7_I_full(int value)
        {
            return (value) / 1382.4;
        }
        public static double get_AnalogFromS7_I_full(byte[] value)
        {
            return get_AnalogFromS7_I_full(IntFromArray(value));
        }
        static int get_S7FromAnalog_I_full(double value)
        {


            return (int)(value * 1382.4);
        }


        /// <summary>
        /// Divisor 1266.9906666, so 12670 counts give about 10.0.
        /// </summary>
        public static double get_AnalogFrom_RAW_I(int value)
        {
            return (value) / 1266.9906666;
        }
        public static double get_AnalogFrom_RAW_I(byte[] value)
        {
            return get_AnalogFrom_RAW_I(IntFromArray(value));
        }

        static int get_RAW_FromAnalog_I(double value)
        {
            return (int)(value * 1266.9906666);
        }


        /// <summary>
        /// Offset scaling: the count divided by 1728, plus 4. 0 gives 4.0 and 27648 gives 20.0. The
        /// inverse subtracts 4 before multiplying, so 12.0 gives 13824.
        /// </summary>
        public static double get_AnalogFromS7_I_hi(int value)
        {
            return ((value) / 1728.0) + 4;
        }
        public static double get_AnalogFromS7_I_hi(byte[] value)
        {
            return get_AnalogFromS7_I_hi(IntFromArray(value));
        }
        static int get_S7FromAnalog_I_hi(double value)
        {
            return (int)((value - 4) * 1728);
        }

        /// <summary>
        /// Divisor 2730.583333, the same as the U_Uni pair apart from the last digits.
        /// </summary>
        public static double get_AnalogFrom_RAW_U(int value)
        {
            return value / 2730.583333;
        }
        public static double get_AnalogFrom_RAW_U(byte[] value)
        {
            return get_AnalogFrom_RAW_U(IntFromArray(value));
        }
        public static int get_RAWFromAnalog_U(double value)
        {
            return (int)(value * 2730.583333);
        }

        #endregion

        /// <summary>
        /// rcv starts empty and is passed by ref to ProcessData. IntFromArray then reads its first
        /// two bytes, so the result is the process value as a signed big-endian 16-bit number,
        /// provided ProcessData leaves at least two bytes.
        /// </summary>
        int read_prozessdaten_value()
        {

            byte[] rcv = new byte[0];
            Hauptfenster.add_debug_log("Lese Prozessdaten");
            gerate.dev_IOlink.ProcessData(null, ref rcv);
            return IntFromArray(rcv);
        }

        double read_prozessdaten_value_in_Celius()
        {
            return read_prozessdaten_value_in_Celius(0.1);
        }

        /// <summary>
        /// Scales the signed process value by faktor. The default 0.1 turns 235 into 23.5 and -200
        /// into -20.0. lese_temperatur passes 0.01 for the 0x13 range, which turns 2350 into 23.5.
        /// </summary>
        double read_prozessdaten_value_in_Celius(double faktor)
        {
            byte[] rcv = new byte[0];
            Hauptfenster.add_debug_log("Lese Prozessdaten");
            gerate.dev_IOlink.ProcessData(null, ref rcv);
            return IntFromArray(rcv) * faktor;   
        }

        /// <summary>
        /// Reads four bytes from index 0x93, subindex 2, and reverses them before
        /// BitConverter.ToInt32. This puts them into the little-endian order BitConverter uses on
        /// common hosts. Bytes 00 00 01 F4 give 500, and FF FF FF 38 give -200.
        /// </summary>
        int read_aux_adc_raw_value()
        {
            byte[] rcv = new byte[0];
            Hauptfenster.add_debug_log("Lese read_aux_adc_raw_value");
            byte[] buffer = new byte[4];
            gerate.dev_IOlink.ReadDeviceData(0x93, 2, ref buffer);
            Array.Reverse(buffer);
            int si = BitConverter.ToInt32(buffer, 0);
            Hauptfenster.add_debug_log("read_aux_adc_raw_value: " + BitConverter.ToString(buffer));
            return si;
        }
        /// <summary>
        /// Averages anzahl readings taken wait_ms apart, using integer division that truncates
        /// toward zero. Readings 10, 11, 12 and 12 give 45 / 4 = 11. anzahl 0 throws
        /// DivideByZeroException. pruefung_8 takes both arguments from parameters 91 and 92.
        /// </summary>
        int read_aux_adc_raw_value_MW(int anzahl,int wait_ms)
        {
            List<int> liste = new List<int>();
            int summe = 0;
            for(int i=0;i<anzahl;i++)
            {
                int value=read_aux_adc_raw_value();
                liste.Add(value);
                summe += value;
                Thread.Sleep(wait_ms);
            }
            Hauptfenster.add_debug_log("Lese read_aux_adc_raw_value Mittelwert");
            return summe/anzahl;
        }

        /// <summary>
        /// Decodes the same way as the aux reader but from subindex 1, and returns only the signed
        /// value. This is the count lese_temperatur_raw_idx93 passes to the two-point calculation.
        /// </summary>
        int read_main_adc_raw_value()
        {
            byte[] rcv = new byte[0];
            Hauptfenster.add_debug_log("Lese read_main_adc_raw_value");
            byte[] buffer = new byte[4];
            gerate.dev_IOlink.ReadDeviceData(0x93, 1, ref buffer);
            Array.Reverse(buffer);
            uint ui=BitConverter.ToUInt32(buffer, 0);
            int si=BitConverter.ToInt32(buffer, 0);
            Hauptfenster.add_debug_log("read_main_adc_raw_value: " + BitConverter.ToString(buffer));
            return si;
        }
        #region Prüfschritte

        /// <summary>
        /// Measures supply current at the voltage in parameter 60 with the current limit from
        /// parameter 57, and records the mean of 20 readings under index 1. After the tolerance
        /// delay the readings are 130 ms apart, so sampling takes about 2.6 s. The smallest reading
        /// is only logged. In pruefgruppe_Versorgung this step runs right after the nominal step
        /// with the supply still on, so the new voltage goes onto a live output.
        /// </summary>
        private bool pruefung_0_0_0_Stromaufnahme_unter( bool einzelschritt)
        {
            
            int pruef_index = 1;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();

           
    

            // Parameter 57 serves as the current limit and 60 as the voltage, as the setStrom and
            // setSpannung calls below show.
            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(60);

            Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            // Only a single-step run switches the supply off and resets the matrix first. In a
            // group run the wiring and power of the previous step remain.
            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);
                Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
            try 
            {
                double value=0;
                // min starts at 100, so the first reading below 100 replaces it.
                double min = 100;
                for (int i = 0; i < 20; i++)
                {
                    Thread.Sleep(130);
                    double strom_messung=   gerate.dev_netzteil.getStromGemessen(0);
                    Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter Messwert:"+ strom_messung.ToString());
                    value += strom_messung;
                    if(strom_messung<min)
                    {
                        min =strom_messung;
                    }
                }
                Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter Kleinste:" + min.ToString());

                Hauptfenster.add_debug_log("pruefung_0_0_0_Stromaufnahme_unter MW:" + (value / 20).ToString());
                // The mean is the sum of 20 readings divided by 20, so a sum of 0.9 gives 0.045 A.
                // add_pruefergebnis judges it against tolerance entry 1, and its bool becomes the
                // step result.
                return prf_allg.add_pruefergebnis(pruef_index, value / 20, "A");
            }



            catch (Exception e)
            {
                // The method name is read through reflection, so the log and the message box name
                // the step that failed.
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }   
        }
        /// <summary>
        /// Nominal current step, index 2. It always resets the supply and the matrix, wires ground
        /// and the module's first input, powers up with parameters 57 and 58, and records the mean
        /// of 20 readings. The waits, the tolerance delay plus 1 s, all come before the first
        /// reading. The readings themselves follow each other without a pause.
        /// </summary>
        private bool pruefung_0_1_0_Stromaufnahme_norm()
        {
            int pruef_index = 2;
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            
            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_0_1_0_Stromaufnahme_norm: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.Reset();
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";
            gerate.dev_matrix.Identifikation(ref message);
            gerate.dev_matrix.Reset();


            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
            // Only the code inside this try is covered by the catch. An exception from the supply
            // or matrix calls above leaves the method uncaught.
            try
            {
                Thread.Sleep(1000);
                double value = 0;
                for (int i = 0; i < 20; i++)
                    value+= gerate.dev_netzteil.getStromGemessen(0);
                return prf_allg.add_pruefergebnis(pruef_index, value/20, "A");
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }   
        }


        /// <summary>
        /// Powers the module as the other steps do and waits for IO-Link ready plus 1 s. It then
        /// asks prf_allg to open factory mode and records the bool under index 9.
        /// </summary>
        private bool pruefung_5_0_0_Factory_open(bool einzelschritt)
        {

            int pruef_index = 9;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();



            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_5_0_0_Factory_open: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            // wait_IO_Link_ready is called without a limit here, and another second passes before
            // factory mode is opened.
            prf_allg.wait_IO_Link_ready();
            Thread.Sleep(1000);
            try
            {
                // The time value comes from tolerance entry 6, not from this step's own entry 9.
                bool value = prf_allg.factorymode_open(prf_allg.get_toleranz(6).Item4);
                return prf_allg.add_pruefergebnis(pruef_index, value, "");

            }



            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Inline variant of the LED step, returning true without touching the rack when
        /// TSM_IgnorLED is checked. It powers the module, applies the resistance from parameter 61
        /// and rebuilds the dev_led link. It then writes each LED pattern to index 0x6A and runs
        /// one XML check per pattern, recording results under indices 10 to 13 and a fixed 1 under
        /// index 14.
        /// </summary>
        private bool pruefung_5_1_x_Leds_save(bool einzelschritt)
        {

            int pruef_index = 10;
            if (Hauptfenster.TSM_IgnorLED.Checked)
                return true;
            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_5_1_x_Leds: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);

            Thread.Sleep(500);
            // The relay is opened and the resistance from parameter 61 is applied on pins 21 and
            // 23 with the output enabled, all before the link to dev_led is rebuilt.
            prf_allg.set_relais_2_4(false);
            set_speise_ohm(true, true, false, false);
            gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(61));
            gerate.dev_kalibrator.setOutputEnable();
            Thread.Sleep(250);

            try
            {

                Hauptfenster.add_debug_log("LED Socket Close");
                // The link is closed, given 500 ms, reopened and given another 500 ms. A false
                // from eyeVision_connect ends the step with a message box but without a test
                // reset. An exception does reset the test.
                gerate.dev_led.eyeVision_disconnect();
                Hauptfenster.add_debug_log("LED Warte");
                Thread.Sleep(500);
                Hauptfenster.add_debug_log("LED Reconnect");
                bool erg_connect = gerate.dev_led.eyeVision_connect();
                Thread.Sleep(500);
                if (erg_connect == false)
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_connect() Antwort: " + erg_connect.ToString(), "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message+"\n\nEyevision absturz", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }








            try
            {
                bool ergebnis_aus = false;
                bool ergebnis_v24_Gruen = false;
                bool ergebnis_v24_Rot = false;
                bool ergebnis_v26_Gruen = false;

                // The result of opening factory mode is not checked here. The pattern writes
                // follow either way.
                prf_allg.factorymode_open(0);


                // Pattern 4 is written before the first check and again after each later check.
                // The later checks write 1, 2 and 3, and the step ends with 0.
                byte[] data = { 4 };


                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, data);
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung AUS");
                // FT and HFT each select an XML file. If both are set, both checks run and erg_all
                // holds the result of the later one. A false from eyeVision_pruefung_xml ends the
                // step at once.
                if (Hauptfenster.FT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_aus_ft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_aus_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }



                if (Hauptfenster.HFT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_aus_hft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_aus_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                // Both branches record the same outcome: false when erg_all is false, and erg_all
                // otherwise. The local flag is raised only on a pass.
                if(gerate.dev_led.erg_all==false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_aus, "");
                }
                else
                {
                    ergebnis_aus = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_aus, "");
                }




                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, data);
                Thread.Sleep(100);

                // pruef_index moves on by one per pattern: 11 for V24 green, 12 for V24 red, 13
                // for V26 green, and 14 for the closing pattern 0.
                pruef_index++;
                byte[] data_1 = { 1 };
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x01");
                prf_allg.write_io_link(0x6A, 0, data_1);
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung V24 Gruen");
                if (Hauptfenster.FT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Gruen_ft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Gruen_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }


                if (Hauptfenster.HFT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Gruen_hft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Gruen_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_v24_Rot, "");
                }
                else
                {
                    ergebnis_v24_Gruen = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_v24_Gruen, "");
                }


                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, data);
                Thread.Sleep(100);

                pruef_index++;
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x02");
                byte[] data_2 = { 2 };
                prf_allg.write_io_link(0x6A, 0, data_2);
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);

                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung V24 ROT");
                if (Hauptfenster.FT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Rot_ft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Rot_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }

                if (Hauptfenster.HFT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V24_Rot_hft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V24_Rot_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_v24_Rot, "");
                }
                else
                {
                    ergebnis_v24_Rot = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_v24_Rot, "");
                }



                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x04");
                prf_allg.write_io_link(0x6A, 0, data);
                Thread.Sleep(100);

                pruef_index++;
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x03");
                byte[] data_3 = { 3 };
                prf_allg.write_io_link(0x6A, 0, data_3);
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);

                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung V26 Gruen");
                if (Hauptfenster.FT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V26_Gruen_ft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V26_Gruen_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }


                if (Hauptfenster.HFT)
                    if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_V26_Gruen_hft.xml"))
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_V26_Gruen_ft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_v26_Gruen, "");
                }
                else
                {
                    ergebnis_v26_Gruen = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_v26_Gruen, "");
                }
                   



                pruef_index++;
                Hauptfenster.add_debug_log("dev_IOlink.WriteDeviceData: 0x6A, 0, 0x00");
                byte[] data_0 = { 0 };
                prf_allg.write_io_link(0x6A, 0, data_0);
                // The wait uses tolerance entry 11, while the fixed result 1 goes to the current
                // index, 14.
                Thread.Sleep(prf_allg.get_toleranz(11).Item4);
                prf_allg.add_pruefergebnis(pruef_index, 1, "");

                Hauptfenster.add_debug_log("LED Auswertung Fertig");

                // Calibrator off, pins opened and relay off before returning. The result is the
                // AND of the four checks, unless ignore_error forces true.
                gerate.dev_kalibrator.setOutputDisable();
                set_speise_ohm(false, false, false, false);
                prf_allg.set_relais_2_4(false);

                if (Hauptfenster.ignore_error)
                    return true;
                return ergebnis_aus && ergebnis_v24_Gruen && ergebnis_v24_Rot && ergebnis_v26_Gruen;

            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                prf_allg.pruefung_reset();
                return false;
            }  
        }
        /// <summary>
        /// LED step used by pruefgruppe_LED. It has the same power and resistance setup as the
        /// inline variant, but prf_allg.init_verbindung_led_tester handles the link setup and
        /// led_prüfung handles each pattern write and check. With TSM_IgnorLED checked it only
        /// waits 5 s and passes. Results go to indices 10 to 13. The closing pattern 0 is sent with
        /// index 11 and false as its last argument.
        /// </summary>
        private bool pruefung_5_1_x_Leds(bool einzelschritt)
        {
            int pruef_index = 10;
            if (Hauptfenster.TSM_IgnorLED.Checked)
            {
                Hauptfenster.add_debug_log("LED Prüfung Übersrpungen, keine eyeVision!");
                Hauptfenster.add_debug_log("Warte 5 Sekunden.....");
                Thread.Sleep(5000);
                Hauptfenster.add_debug_log("LED Prüfung fertig");
                return true;
            }

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_5_1_x_Leds: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);



            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);

            Thread.Sleep(500);
            prf_allg.set_relais_2_4(false);
            set_speise_ohm(true, true, false, false);
            gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(61));
            gerate.dev_kalibrator.setOutputEnable();
            Thread.Sleep(250);
            // If the link cannot be set up, the step returns false right here, before the cleanup
            // at the end of the try.
            if (!prf_allg.init_verbindung_led_tester())
                return false;
            try
            {
                string file_namen = "";
                bool ergebnis_aus = false;
                bool ergebnis_v24_Gruen = false;
                bool ergebnis_v24_Rot = false;
                bool ergebnis_v26_Gruen = false;
                prf_allg.factorymode_open(0);

                byte[] data = { 4 }; 
                // HFT is tested before FT, so when both flags are set the FT file wins. With
                // neither flag set, the first name stays empty and each later pattern keeps the
                // previous name.
                if (Hauptfenster.HFT)
                    file_namen = "Led_aus_hft.xml";
                if (Hauptfenster.FT)
                    file_namen = "Led_aus_ft.xml";
                ergebnis_aus = prf_allg.led_prüfung(pruef_index, data, "LEDs aus", file_namen, true);


                pruef_index++;
                byte[] data_1 = { 1 };
                if (Hauptfenster.HFT)
                    file_namen = "Led_V24_Gruen_hft.xml";
                if (Hauptfenster.FT)
                    file_namen = "Led_V24_Gruen_ft.xml";
                ergebnis_v24_Gruen = prf_allg.led_prüfung(pruef_index, data_1, "V24 Grün", file_namen, true);


                pruef_index++;
                byte[] data_2 = { 2 };
                if (Hauptfenster.HFT)
                    file_namen = "Led_V24_Rot_hft.xml";
                if (Hauptfenster.FT)
                    file_namen = "Led_V24_Rot_ft.xml";
                ergebnis_v24_Rot = prf_allg.led_prüfung(pruef_index, data_2, "V24 Rot", file_namen,true);


                pruef_index++;
                byte[] data_3 = { 3 };
                if (Hauptfenster.HFT)
                    file_namen = "Led_V26_Gruen_hft.xml";
                if (Hauptfenster.FT)
                    file_namen = "Led_V26_Gruen_ft.xml";
             
                ergebnis_v26_Gruen = prf_allg.led_prüfung(pruef_index, data_3, "V26 Grün", file_namen, true);
               
                byte[] data_0 = { 0 };
                file_namen = "";
                // Pattern 0 is sent with an empty file name and false as its last argument. Its
                // return value is dropped, so it never fails the step.
                prf_allg.led_prüfung(11, data_0, "Automatisch", file_namen, false);
               

                Hauptfenster.add_debug_log("LED Auswertung Fertig"+": Ergebnisse: "+ergebnis_aus.ToString()+" "+ergebnis_v24_Gruen.ToString()+" "+ergebnis_v24_Rot.ToString()+" "+ergebnis_v26_Gruen.ToString());

                gerate.dev_kalibrator.setOutputDisable();
                set_speise_ohm(false, false, false, false);
                prf_allg.set_relais_2_4(false);
                // ignore_error makes the step pass even when a check failed. The individual
                // results were already recorded.
                if (Hauptfenster.ignore_error)
                    return true;
                return ergebnis_aus && ergebnis_v24_Gruen && ergebnis_v24_Rot && ergebnis_v26_Gruen;

            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                prf_allg.pruefung_reset();
                return false;
            }  
        }






        /// <summary>
        /// Takes current and voltage from parameters 1 and 2, while the other power-up steps use 57
        /// and 58. After the tolerance-6 delay it closes factory mode and reads the state back
        /// through ioLinkdevice. Index 15 passes when istEntriegelt reports false, hence the
        /// negation.
        /// </summary>
        private bool pruefung_5_2_0_Factory_close(bool einzelschritt)
        {

            int pruef_index = 15;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
           

            
            double strom = prf_allg.get_paramter(1);
            double spannung = prf_allg.get_paramter(2);

            Hauptfenster.add_debug_log("pruefung_3_2_0_Factory_close: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            try
            {
                Thread.Sleep(prf_allg.get_toleranz(6).Item4);
                prf_allg.factorymode_close();
                bool statefactory_read = ioLinkdevice.istEntriegelt(gerate.dev_IOlink);
                return prf_allg.add_pruefergebnis(pruef_index, !statefactory_read, "");

            }
            catch (Exception e)
            {
                Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;  
            }
        }



        /// <summary>
        /// Reads the IO-Link identification indices 16 to 23 into the main window's modul_infos_*
        /// fields. It then checks the product name at index 18, which must contain 'RD' or 'RTD' or
        /// the check fails unless ignore_error is set. A name with 'FAILSAFE' triggers a write of
        /// module data. For HFT_RTD and FT_RTD articles the name is read again and must contain
        /// 'MULT'. If it does not, module data are written, and a successful write ends the check
        /// as passed.
        /// </summary>
        private bool get_modul_diag()
        {

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);
            // The supply is switched off both before and after the new values are set, and the
            // matrix is reset. Only the ground link is closed before power-on here.
            gerate.dev_netzteil.PowerOff(0);
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);
            gerate.dev_netzteil.PowerOff(0);
            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";
            gerate.dev_matrix.Identifikation(ref message);
            gerate.dev_matrix.Reset();
            Thread.Sleep(100);
            set_power_master_ground(1,true);
          
            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            try
            {
               // The device is reset, and factory mode is opened before the identification reads.
               prf_allg.reset_device(true, false, false, 2, 4);
               

                bool factory = prf_allg.factorymode_open(10);

                // Each buffer is two bytes long and passed by ref, so each text's length depends
                // on what ReadDeviceData leaves in it. Encoding.Default decodes the bytes with a
                // code page that depends on the system and runtime.
                byte[] rcv = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(16, 0, ref rcv);
                Hauptfenster.modul_infos_VendorName = System.Text.Encoding.Default.GetString(rcv).ToString();

                byte[] rcv2 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(17, 0, ref rcv2);
                Hauptfenster.modul_infos_VendorText = System.Text.Encoding.Default.GetString(rcv2).ToString();

                byte[] rcv3 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(18, 0, ref rcv3);
                Hauptfenster.modul_infos_ProductName = System.Text.Encoding.Default.GetString(rcv3).ToString();

                byte[] rcv4 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(19, 0, ref rcv4);
                Hauptfenster.modul_infos_ProductID = System.Text.Encoding.Default.GetString(rcv4).ToString();

                byte[] rcv5 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(20, 0, ref rcv5);
                Hauptfenster.modul_infos_ProductText = System.Text.Encoding.Default.GetString(rcv5).ToString();

                byte[] rcv6 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(21, 0, ref rcv6);
                Hauptfenster.modul_infos_SerialNumber = System.Text.Encoding.Default.GetString(rcv6).ToString();

                byte[] rcv7 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(22, 0, ref rcv7);
                Hauptfenster.modul_infos_HardwareRevision = System.Text.Encoding.Default.GetString(rcv7).ToString();

                byte[] rcv8 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(23, 0, ref rcv8);
                Hauptfenster.modul_infos_FirmwareRevision = System.Text.Encoding.Default.GetString(rcv8).ToString();

                byte[] rcv9 = new byte[2];
                // Index 18 is read once more into its own buffer for the product-type check.
                gerate.dev_IOlink.ReadDeviceData(18, 0, ref rcv9);

                string produktart = System.Text.Encoding.Default.GetString(rcv9);
                string produktart_string = produktart.ToString();

                System.Windows.Forms.ListViewItem pruef_6 = new System.Windows.Forms.ListViewItem();
                pruef_6.Text = "ModuleDiagnose Produktart";
                pruef_6.SubItems.Add("....RTD.....");
                pruef_6.SubItems.Add("....RTD.....");
                pruef_6.SubItems.Add(produktart_string);
                // 'RTD' does not contain 'RD' as a substring, so both tests are needed to accept
                // either form. The row shows the expected text and, in its last column, the name
                // that was read.
                if (produktart_string.Contains("RD") || produktart_string.Contains("RTD"))
                {
                    pruef_6.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.einzelpruefung_add(pruef_6);
                }
                else
                {
                    pruef_6.BackColor = System.Drawing.Color.Red;
                    prf_allg.einzelpruefung_add(pruef_6);
                    if (Hauptfenster.ignore_error == false)
                        return false;
                }

                System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
                pruef.Text = "ModuleDiagnose";
                pruef.SubItems.Add("");
                pruef.SubItems.Add("");
                pruef.SubItems.Add(produktart_string);
                // A FAILSAFE name gets a violet row and a module-data write. The row is added
                // before the write, and the write's result does not change the outcome.
                if (produktart_string.Contains("FAILSAFE"))
                {
                    pruef.BackColor = System.Drawing.Color.Violet;
                    prf_allg.einzelpruefung_add(pruef);
                    schreibe_moduldaten(false);
                }
                else
                {
                    pruef.BackColor = System.Drawing.Color.YellowGreen;
                    prf_allg.einzelpruefung_add(pruef);
                }

                // The second name check applies only to the two RTD article types. Other types
                // pass once the first check has passed.
                if (artikel_gewaehlt.modul_type == (byte)typ.HFT_RTD || artikel_gewaehlt.modul_type == (byte)typ.FT_RTD)
                {
                    prf_allg.factorymode_open(10);
                    byte[] rcv4_1 = new byte[2];
                    gerate.dev_IOlink.ReadDeviceData(18, 0, ref rcv4_1);
                    string produktart_1 = System.Text.Encoding.Default.GetString(rcv4_1);
                    string produktart_string_1 = produktart_1.ToString();
                    System.Windows.Forms.ListViewItem pruef_1_1 = new System.Windows.Forms.ListViewItem();
                    pruef_1_1.Text = "ModuleDiagnose Produktname";
                    pruef_1_1.SubItems.Add("MULT-PAR");
                    pruef_1_1.SubItems.Add("MULT-PAR");
                    pruef_1_1.SubItems.Add(produktart_string_1);
                    if (produktart_string_1.Contains("MULT") == false)
                    {
                        pruef_1_1.BackColor = System.Drawing.Color.Red;
                        prf_allg.einzelpruefung_add(pruef_1_1);
                        // A successful write returns true at once. A failed write fails the check
                        // unless ignore_error is set, in which case control falls through to the
                        // final true.
                        if (schreibe_moduldaten(false))
                            return true;
                        if (Hauptfenster.ignore_error == false)
                            return false;
                    }
                    else
                    {
                        pruef_1_1.BackColor = System.Drawing.Color.YellowGreen;
                        prf_allg.einzelpruefung_add(pruef_1_1);
                    }
                   
                }




            }



            catch (Exception e)
            {
                // Exceptions reset the test and show a message box but, unlike in most steps, are
                // not written to the debug log.
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Powers the module, opens factory mode, and for the two RTD article types lets prf_allg
        /// write the module data, while other types get an error row. It then commits with 0xA5 on
        /// index 0x61, waits 2.5 s, closes factory mode, resets the module and waits for IO-Link
        /// ready before recording 'Speicherrn' as OK. An exception records its text and fails the
        /// step unless ignore_error is set. With ignore_error set the method returns true even
        /// after an exception.
        /// </summary>
        private bool schreibe_moduldaten(bool einzelschritt)
        {

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("schreibe_moduldaten: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);
            gerate.dev_kalibrator.Reset();


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            prf_allg.wait_IO_Link_ready();
            Thread.Sleep(500);

            try
            {
                bool factory_mode = prf_allg.factorymode_open(1000);

                if (artikel_gewaehlt.modul_type == (byte)typ.HFT_RTD || artikel_gewaehlt.modul_type == (byte)typ.FT_RTD)
                {
                    prf_allg.schreibe_moduldaten_allg();
                }
                else
                {
                    // With ignore_error set, the commit, close and reset still run for an unknown
                    // module type.
                    prf_allg.add_pruefergebnis("Modul Type " + artikel_gewaehlt.modul_type.ToString() + " ungueltig oder unbekannt, Erwartet: 18 (HFT RTD) oder 19 (FT RTD) ", "", "", "Fehler",false);
                    if (Hauptfenster.ignore_error == false)
                        return false;
                }



                Hauptfenster.add_debug_log("Speichern....");

                byte[] data = { 0xA5 };
                prf_allg.write_io_link(0x61, 0, data);
                prf_allg.warten(2500, " bis Speicherung durchgeführt ist.");


                prf_allg.factorymode_close();
                // All three reset flags are true here, while both calibration steps pass (false,
                // false, true).
                prf_allg.reset_device(true, true, true, 2, 4);
                // The limit given is 10000. The OK row is added whatever wait_IO_Link_ready
                // returns.
                prf_allg.wait_IO_Link_ready(10000);

                prf_allg.add_pruefergebnis("Speicherrn", "", "", "OK", true);
            }
            catch (Exception e1)
            {
               prf_allg.add_pruefergebnis("Fehler: ", "", "", e1.ToString(), false);
               if (Hauptfenster.ignore_error == false)
                    return false;
                
            }
            return true;
        }

        /// <summary>
        /// Powers up as schreibe_moduldaten does, but with a 3000 limit for IO-Link ready. It then
        /// makes one call to prf_allg.write_moduldata_SpecificTag, whose bool is the result. No
        /// commit, factory-mode change or reset follows in this method. factory_mode starts true,
        /// so an exception with ignore_error set ends the method with true.
        /// </summary>
        private bool schreibe_moduldaten_ohne_Factory(bool einzelschritt)
        {

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("schreibe_moduldaten: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);
            gerate.dev_kalibrator.Reset();


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            prf_allg.wait_IO_Link_ready(3000);
            Thread.Sleep(500);

            bool factory_mode = true;
            try
            {
                factory_mode = prf_allg.write_moduldata_SpecificTag();
            }
            catch (Exception e1)
            {
                prf_allg.add_pruefergebnis("Fehler: ", "", "", e1.ToString(), false);
                if (Hauptfenster.ignore_error == false)
                    return false;

            }
            return factory_mode;
        }
         
        /// <summary>
        /// Functional temperature step using the resistance from parameter 61. It reads the process
        /// value in two-wire (index 3), then again after writing 2 to 0x48 for four-wire (index 4).
        /// It simulates two broken leads by opening pin 1 (index 5) and then pin 4 (index 6). It
        /// reads the same break bit after writing 1 to 0x48 with pin 4 still open (index 7), and
        /// reads the temperature in that state (index 8). The step passes only if every collected
        /// result passed.
        /// </summary>
        private bool pruefung_4_0_0_Temperaturmessung(bool einzelschritt)
        {

            int pruef_index = 3;
            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();
            
            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_4_0_0_Temperaturmessung: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }
            
            set_power_master_ground(1, true);
            set_power_master_pruefling(2, 4, true);

            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");

            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready();
            Thread.Sleep(500);

            // A reset follows the first ready and is awaited the same way before any measurement.
            prf_allg.reset_device();
            prf_allg.wait_IO_Link_ready();
            try
            {


                double value = 0;
                List<bool> erg_list = new List<bool>();
                prf_allg.set_relais_2_4(false);
                set_speise_ohm(true, true, false, false);
                Hauptfenster.add_debug_log("pruefung_4_0_0_Temperaturmessung() gerate.dev_kalibrator.setOhmAusgang ");
                gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(61));
                Hauptfenster.add_debug_log("pruefung_4_0_0_Temperaturmessung() gerate.dev_kalibrator.setOutputEnable ");
                gerate.dev_kalibrator.setOutputEnable();
                Thread.Sleep(250);

                pruef_index = 3;
                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                // With the default factor 0.1, a process value of 235 becomes 23.5 °C.
                value = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, value, "°C"));



                pruef_index++;
                Hauptfenster.add_debug_log("Umschalten auf 4-Leiter Messung");
                set_speise_ohm(true, true, true, true);
                byte[] data_4_leiter = { 2 };
                // Writing 2 to index 0x48 is the switch the log calls four-wire. The four-wire
                // calibration ranges use the same value.
                prf_allg.write_io_link(0x48, 0, data_4_leiter);
                // set_speise_ohm left the calibrator disabled, so it is enabled again before the
                // wait.
                gerate.dev_kalibrator.setOutputEnable();
                prf_allg.warten((prf_allg.get_toleranz(pruef_index).Item4));
                value = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, value, "°C"));



                pruef_index++;
                // Pin 1 opens while the others stay closed. This overload also disables the
                // calibrator output, and it stays off through both break steps until it is enabled
                // before the three-wire write.
                set_speise_ohm(false, true, true, true);
                Hauptfenster.add_debug_log("Simuliere Wire-Break");
                prf_allg.warten((prf_allg.get_toleranz(pruef_index).Item4));
                byte[] rcv_bruch = new byte[4];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch);
                // The binary string is written most significant bit first, so character 5 is bit 2
                // of byte 2. 0x04 gives '00000100' and a recorded 1, and 0x00 records 0.
                string bit_string = Convert.ToString(rcv_bruch[2], 2).PadLeft(8, '0');
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch) + " BitArray: " + bit_string);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(bit_string[5].ToString()), ""));




                pruef_index++;
                set_speise_ohm(true, true, true, false);
                Hauptfenster.add_debug_log("Simuliere Wire-Break");
                prf_allg.warten((prf_allg.get_toleranz(pruef_index).Item4));
                byte[] rcv_bruch_1 = new byte[4];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch_1);
                string bit_string_1 = Convert.ToString(rcv_bruch_1[2], 2).PadLeft(8, '0');
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch_1) + " BitArray: " + bit_string_1);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(bit_string_1[5].ToString()), ""));





                pruef_index++;

                gerate.dev_kalibrator.setOutputEnable();

                Hauptfenster.add_debug_log("Umschalten auf 3-Leiter Messung");
                byte[] data_3_leiter = { 1 };
                prf_allg.write_io_link(0x48, 0, data_3_leiter);// switch to 3 wire
                byte[] rcv_bruch_2 = new byte[4];

                prf_allg.warten((prf_allg.get_toleranz(pruef_index).Item4));
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch_2);
                string bit_string_2 = Convert.ToString(rcv_bruch_2[2], 2).PadLeft(8, '0');
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch_2) + " BitArray: " + bit_string_2);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(bit_string_2[5].ToString()), ""));

                pruef_index++;

                prf_allg.warten((prf_allg.get_toleranz(pruef_index).Item4));

                value = read_prozessdaten_value_in_Celius();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, value, "°C"));




                gerate.dev_kalibrator.setOutputDisable();
                set_speise_ohm(false, false, false, false);
                prf_allg.set_relais_2_4(false);

                // Every result is recorded before this scan, so an early failure still leaves all
                // later rows in the report.
                for (int i = 0; i < erg_list.Count; i++)
                {
                    if (erg_list[i] == false)
                        return false;
                }
                return true;
            }



            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }  
        }
       
        /// <summary>
        /// Splits a target voltage over the two channels, with channel 0 taking at most 28 and
        /// channel 1 the rest. 32 gives 28 on channel 0 and 4 on channel 1. 24 gives 24 and 0.1, so
        /// the series sum is 24.1, and exactly 28 takes the second branch and gives 28.1.
        /// </summary>
        private void set_spannung_dual(double spannung)
        {
            double spannung1=0;
            double spannung2=0;
            if(spannung>28)
            {
                gerate.dev_netzteil.setSpannung(28, 0);
                gerate.dev_netzteil.setSpannung(spannung-28, 1);
                spannung1=28;
                spannung2=spannung-28;

            }
            else
            {
                gerate.dev_netzteil.setSpannung(spannung, 0);
                gerate.dev_netzteil.setSpannung(0.1, 1);
                spannung1=spannung;
                spannung2=0.1;
            }
             Hauptfenster.add_debug_log("set_spannung_dual: Setze Spannung 1 :" +spannung1.ToString() + " Setze Spannung 2 :" +spannung2.ToString());
        }
     
        /// <summary>
        /// Tests bit pos counted from the least significant bit. IsBitSet(0x20, 5) and
        /// IsBitSet(0x30, 4) are true, and IsBitSet(0x20, 4) is false.
        /// </summary>
        private bool IsBitSet(byte b, int pos)
        {
            return (b & (1 << pos)) != 0;
        }

        /// <summary>
        /// Voltage-monitoring step, indices 16 to 20. Supply 1 feeds the master while supply 2 is
        /// stacked on it to feed the module, so set_spannung_dual can raise the module voltage
        /// above one channel's range. At the nominal voltage and at parameters 62 to 65 it reads
        /// index 0x45 and looks at bits 5 and 4 of byte 3. The nominal, 63 and 65 steps expect
        /// neither bit, the 62 step expects bit 5, and the 64 step expects bit 4.
        /// </summary>
        private bool pruefung_6_0_0_Spannungsüberwachung(bool einzelschritt)
        {

            int pruef_index = 16;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();

          

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_6_0_0_Spannungsüberwachung: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);
            // Channel 1 starts at 0 with the same current limit. Both channels are switched off
            // and the matrix is reset before the new wiring, even when einzelschritt is false.
            gerate.dev_netzteil.setSpannung(0, 1);
            gerate.dev_netzteil.setStrom(strom, 1);
            gerate.dev_netzteil.PowerOff(0);
            gerate.dev_netzteil.PowerOff(1);
            gerate.dev_matrix.Reset();


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_ext_power_master(1, 2, true);
            Hauptfenster.add_debug_log("Schalte zweites Netzteil in Reihe dazu, Versorgung Master weiterhin nur über Netzteil 1");

            Hauptfenster.add_debug_log("Verbinde Netzteil 1 (+),125 mit Netzteil 2 (-),128 über Schine: " + 2.ToString());
            // Supply 1 plus and supply 2 minus share bus 2, which already carries master plus from
            // set_ext_power_master. Supply 2 plus reaches module input 190 on bus 3.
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
            prf_allg.wait_IO_Link_ready();
            Thread.Sleep(500);

            prf_allg.reset_device();
            prf_allg.wait_IO_Link_ready();

            #region code
            try
            {
                List<bool> erg_list = new List<bool>();
                prf_allg.set_relais_2_4(false);
                set_speise_ohm(true, true, false, false);
                gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(61));
                gerate.dev_kalibrator.setOutputEnable();
                Thread.Sleep(250);


                byte[] rcv_bruch = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch, 0));
                int value = BitConverter.ToInt32(rcv_bruch, 0);
                bool payload_err_low = IsBitSet(rcv_bruch[3], 5);
                bool payload_err_hi = IsBitSet(rcv_bruch[3], 4);
                if (payload_err_low == false && payload_err_hi == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(rcv_bruch[3].ToString("X2")), ""));


                pruef_index++;
                // Parameters 62 to 65 hold the module voltages for the four level steps. Each one
                // is split across the two channels before the tolerance delay and the read.
                spannung = prf_allg.get_paramter(62);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + spannung.ToString());
                set_spannung_dual(spannung);
                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);

                byte[] rcv_bruch1 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch1);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch1, 0));
                int value1 = BitConverter.ToInt32(rcv_bruch1, 0);
                bool payload_err_low1 = IsBitSet(rcv_bruch1[3], 5);
                // Here bit 5 is the expected state and records 20, the same number a lone bit 5
                // (0x20) would give through the hex path.
                if (payload_err_low1 == true)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 20, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(rcv_bruch1[3].ToString("X2")), ""));

                pruef_index++;
                spannung = prf_allg.get_paramter(63);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + spannung.ToString());
                set_spannung_dual(spannung);
                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                byte[] rcv_bruch2 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch2);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch2, 0));
                int value2 = BitConverter.ToInt32(rcv_bruch2, 0);
                bool payload_err_low2 = IsBitSet(rcv_bruch2[3], 5);
                bool payload_err_hi2 = IsBitSet(rcv_bruch2[3], 4);
                if (payload_err_low2 == false && payload_err_hi2 == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(rcv_bruch2[3].ToString("X2")), ""));

                pruef_index++;
                spannung = prf_allg.get_paramter(64);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + spannung.ToString());
                set_spannung_dual(spannung);
                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                byte[] rcv_bruch3 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch3);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch3, 0));
                int value3 = BitConverter.ToInt32(rcv_bruch3, 0);
                // This step tests bit 4 and records 10, which matches a lone bit 4 (0x10) on the
                // hex path.
                bool payload_err_low3 = IsBitSet(rcv_bruch3[3], 4);
                if (payload_err_low3 == true)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 10, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(rcv_bruch3[3].ToString("X2")), ""));

                pruef_index++;
                spannung = prf_allg.get_paramter(65);
                Hauptfenster.add_debug_log("Setze Spannung auf :  " + spannung.ToString());
                set_spannung_dual(spannung);
                Hauptfenster.add_debug_log("Warten " + prf_allg.get_toleranz(pruef_index).Item4.ToString());
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                byte[] rcv_bruch4 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x45, 0, ref rcv_bruch4);
                Hauptfenster.add_debug_log("Lese Daten von 0x45:  " + BitConverter.ToString(rcv_bruch4, 0));
                int value4 = BitConverter.ToInt32(rcv_bruch4, 0);
                bool payload_err_low4 = IsBitSet(rcv_bruch4[3], 5);
                bool payload_err_hi4 = IsBitSet(rcv_bruch4[3], 4);
                if (payload_err_low4 == false && payload_err_hi4 == false)
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, 0, ""));
                else
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, Convert.ToDouble(rcv_bruch4[3].ToString("X2")), ""));



                gerate.dev_kalibrator.setOutputDisable();
                set_speise_ohm(false, false, false, false);
                prf_allg.set_relais_2_4(false);
                // The master's plus and minus links from set_ext_power_master are opened here. The
                // test is then reset and given 2 s before the results are scanned.
                set_ext_power_master(1, 2, false);
                prf_allg.pruefung_reset();
                prf_allg.warten(2000, "Reset_Device nach Spannungstest");
                for (int i = 0; i < erg_list.Count; i++)
                {
                    if (erg_list[i] == false)
                        return false;
                }
                return true;
            }

            #endregion

            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }


        }
        /// <summary>
        /// Bootloader step, indices 21 to 23, which passes without testing when TSM_IgnorLED is
        /// checked. It feeds the module's second input (191) from the series pair and its first
        /// input (190) from supply 1. It checks one LED pattern at the voltage from parameter 66.
        /// It then sets parameter 67, cuts input 190 for 300 ms and reconnects it before checking
        /// the second pattern. Index 23 records whether IO-Link comes up within the 3000 limit.
        /// </summary>
        private bool pruefung_7_0_0_Bootloader(bool einzelschritt)
        {
            if (Hauptfenster.TSM_IgnorLED.Checked)
                return true;
            int pruef_index = 21;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();

           

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_7_0_0_Bootloader: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            
            // Only current limits are set before the wiring, with channel 1 limited to 0.001. The
            // voltages come later from set_spannung_dual.
            gerate.dev_netzteil.setStrom(strom, 0);
            gerate.dev_netzteil.setStrom(.001, 1);
            gerate.dev_netzteil.PowerOff(0);
            gerate.dev_netzteil.PowerOff(1);
            gerate.dev_matrix.Reset();


            Hauptfenster.add_debug_log("Schalte Matrix");

            // The relay is closed here and opened again at the start of the try, before the
            // resistance from parameter 37 is applied.
            prf_allg.set_relais_2_4(true);
            #region code

            try
            {
                List<bool> erg_list = new List<bool>();

                prf_allg.set_relais_2_4(false);
                set_speise_ohm(true, true, false, false);
                gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(37));
                gerate.dev_kalibrator.setOutputEnable();
                Thread.Sleep(250);



                bool power_on = true;
                Hauptfenster.add_debug_log("Verbinde=" + power_on.ToString() + " Netzteil(-),126 mit IOMaster(-),187 über Schine: " + 1.ToString());
                gerate.dev_matrix.Set_Corsspoint(1, 126, power_on);
                gerate.dev_matrix.Set_Corsspoint(1, 187, power_on);

                Hauptfenster.add_debug_log("Verbinde=" + power_on.ToString() + " Netzteil 1 (+),125 mit Netzteil 2 (-),128 über Schine: " + 2.ToString());
                gerate.dev_matrix.Set_Corsspoint(2, 125, power_on);
                gerate.dev_matrix.Set_Corsspoint(2, 128, power_on);

                Hauptfenster.add_debug_log("Verbinde=" + power_on.ToString() + " Netzteil 2 (+),127 mit Pruefling(InPin2),191 über Schine: " + 3.ToString());
                gerate.dev_matrix.Set_Corsspoint(3, 127, power_on);
                gerate.dev_matrix.Set_Corsspoint(3, 191, power_on);

                // The voltage is set after the wiring and 100 ms before both channels switch on.
                // Input 190 joins supply 1 plus only after power-on.
                spannung = prf_allg.get_paramter(66);
                set_spannung_dual(spannung);
                prf_allg.warten(100);
                gerate.dev_netzteil.PowerOn(0);
                gerate.dev_netzteil.PowerOn(1);

                // Bus 2 now carries input 190 alongside supply 1 plus and supply 2 minus.
                Hauptfenster.add_debug_log("Verbinde=" + power_on.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 über Schine: " + 2.ToString());
                gerate.dev_matrix.Set_Corsspoint(2, 125, power_on);
                gerate.dev_matrix.Set_Corsspoint(2, 190, power_on);



                try
                {

                    Hauptfenster.add_debug_log("LED Socket Close");
                    gerate.dev_led.eyeVision_disconnect();
                    Hauptfenster.add_debug_log("LED Warte");
                    Thread.Sleep(500);
                    Hauptfenster.add_debug_log("LED Reconnect");
                    bool erg_connect = gerate.dev_led.eyeVision_connect();
                    Thread.Sleep(500);
                    if (erg_connect == false)
                    {
                        MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_connect() Antwort: " + erg_connect.ToString(), "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Hauptfenster.add_debug_log("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message);
                    prf_allg.pruefung_reset();
                    MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message + "\n\nEyevision absturz", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }







                bool ergebnis_bootloader_Gruen_1 = false;
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung Bootloader Gruen LED2");
                // Only the hft XML files are used in this step, whatever the FT and HFT flags say.
                if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_bootloader_Gruen2_hft.xml"))
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_bootloader_Gruen2_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_bootloader_Gruen_1, "");
                }
                else
                {
                    ergebnis_bootloader_Gruen_1 = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_bootloader_Gruen_1, "");
                }
                
                erg_list.Add(ergebnis_bootloader_Gruen_1);

                
                spannung = prf_allg.get_paramter(67);
                set_spannung_dual(spannung);
                prf_allg.warten(100," - bis Spannung stabil ist");
                Hauptfenster.add_debug_log("Prüfling abschalten");
                // Toggling the 125–190 link drops and restores input 190 while the series feed on
                // 191 stays, after the voltage has changed to parameter 67.
                power_on = false;
                Hauptfenster.add_debug_log("Verbinde=" + power_on.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 über Schine: " + 2.ToString());
                gerate.dev_matrix.Set_Corsspoint(2, 125, power_on);
                gerate.dev_matrix.Set_Corsspoint(2, 190, power_on);
                prf_allg.warten(300, " - Prüfling L+ abschalten und einschalten");
                Hauptfenster.add_debug_log("Prüfling einschalten");
                power_on = true;
                Hauptfenster.add_debug_log("Verbinde=" + power_on.ToString() + " Netzteil(+),125 mit Pruefling(InPin1),190 über Schine: " + 2.ToString());
                gerate.dev_matrix.Set_Corsspoint(2, 125, power_on);
                gerate.dev_matrix.Set_Corsspoint(2, 190, power_on);


                pruef_index++;
                bool ergebnis_bootloader_Gruen_2 = false;
                Thread.Sleep(prf_allg.get_toleranz(pruef_index).Item4);
                Thread.Sleep(100);
                Hauptfenster.add_debug_log("LED Auswertung Bootloader Gruen LED1");

                if (!gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + "Led_bootloader_Gruen1_hft.xml"))
                {
                    MessageBox.Show("Fehler in Funktion: gerate.dev_led.eyeVision_pruefung_xml(Hauptfenster.config_dir + Led_bootloader_Gruen1_hft.xml", "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                if (gerate.dev_led.erg_all == false)
                {
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_bootloader_Gruen_2, "");
                }
                else
                {
                    ergebnis_bootloader_Gruen_2 = gerate.dev_led.erg_all;
                    prf_allg.add_pruefergebnis(pruef_index, ergebnis_bootloader_Gruen_2, "");
                }
               
                erg_list.Add(ergebnis_bootloader_Gruen_2);
                pruef_index++;

                Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
                // The bool from wait_IO_Link_ready is both recorded under index 23 and collected,
                // so a module that does not come up fails the step.
                bool ergebnis_bootloader_puefung = prf_allg.wait_IO_Link_ready(3000);
                prf_allg.add_pruefergebnis(pruef_index, ergebnis_bootloader_puefung, "");
                erg_list.Add(ergebnis_bootloader_puefung);

                gerate.dev_kalibrator.setOutputDisable();
                set_speise_ohm(false, false, false, false);
                prf_allg.set_relais_2_4(false);

                // The cleanup and the test reset run before the result scan, so a failed pattern
                // check that got this far still leaves the calibrator, pins and relay reset.
                prf_allg.pruefung_reset();

                for (int i = 0; i < erg_list.Count; i++)
                {
                    if (erg_list[i] == false)
                        return false;
                }
                return true;
            }

            #endregion

            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }


        }

        /// <summary>
        /// Handles one calibration point. It sets the calibrator to ohm_ausgabe, records a pass,
        /// enables the output and waits. It then makes 0x48 hold idx_48 and 0x44 hold idx_44,
        /// changing each only if it differs, and finally waits and reads the raw main ADC count
        /// into messergebnis. pruefnr advances once per register change and once for the reading,
        /// so with both registers already right a call starting at 28 ends at 29.
        /// </summary>
        List<bool> lese_temperatur_raw_idx93(ref int pruefnr, byte[] idx_44, byte[] idx_48, double ohm_ausgabe, ref int messergebnis)
        {
            List<bool> reterg = new List<bool>();
            Hauptfenster.add_debug_log("Stelle Kalibrator auf Wert: " + ohm_ausgabe.ToString());
            gerate.dev_kalibrator.setOhmAusgang(ohm_ausgabe);
            
            reterg.Add(prf_allg.add_pruefergebnis(pruefnr, true, ""));
            gerate.dev_kalibrator.setOutputEnable();
            prf_allg.warten(prf_allg.get_toleranz(pruefnr).Item4);

            Hauptfenster.add_debug_log("lese_temperatur() - Prüfe idx_48");
            byte[] rcv_0x48 = new byte[2];
            gerate.dev_IOlink.ReadDeviceData(0x48, 0, ref rcv_0x48);
            // Only the first byte is compared and written. 0x48 is written directly, and after the
            // tolerance delay the read-back byte is recorded.
            if (rcv_0x48[0] != idx_48[0])
            {
                pruefnr++;
                Hauptfenster.add_debug_log("lese_temperatur() - Update register idx_48");
                prf_allg.write_io_link(0x48, 0, idx_48);
                prf_allg.warten(prf_allg.get_toleranz(pruefnr).Item4," Warten nach Schreibvorgang.");
                gerate.dev_IOlink.ReadDeviceData(0x48, 0, ref rcv_0x48);
                reterg.Add(prf_allg.add_pruefergebnis(pruefnr, rcv_0x48[0], ""));
            }

            Hauptfenster.add_debug_log("lese_temperatur() - Prüfe idx_44");
            byte[] rcv_0x44 = new byte[2];
            gerate.dev_IOlink.ReadDeviceData(0x44, 0, ref rcv_0x44);
            // The range at 0x44 is changed through prf_allg.switch_mode with the tolerance delay,
            // and its double result is recorded. Here 0x48 is handled before 0x44, the reverse of
            // lese_temperatur.
            if (rcv_0x44[0] != idx_44[0])
            {
                pruefnr++;
                Hauptfenster.add_debug_log("lese_temperatur() - Update register idx_44");
                double ret_ergebnis = prf_allg.switch_mode(idx_44, prf_allg.get_toleranz(pruefnr).Item4);
                reterg.Add(prf_allg.add_pruefergebnis(pruefnr, ret_ergebnis, ""));
            }
            pruefnr++;
            prf_allg.warten(prf_allg.get_toleranz(pruefnr).Item4, " bis Messung startet.");
            // The raw count goes back to the caller rather than a temperature. The result recorded
            // for this index is always true.
            messergebnis = read_main_adc_raw_value();
            reterg.Add(prf_allg.add_pruefergebnis(pruefnr, true, ""));


            return reterg;
        }
        /// <summary>
        /// Calibration starting at index 24. After a reset and opening factory mode it measures
        /// five ranges in four-wire mode at two resistances each: 0x44 values 0x17 down to 0x13
        /// with ADC gains 1, 2, 4, 8 and 16. It turns each pair into a gain and an offset word,
        /// then takes a single-point offset from the aux ADC. The six gains go to 0x67 and the six
        /// offsets to 0x64, committed with 0xA5 on 0x61 under indices 62 to 64.
        /// </summary>
        private bool pruefung_8_0_0_Kalibrierung(bool einzelschritt)
        {

            int pruef_index = 24;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_8_0_0_Kalibrierung: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, -1, true);

            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready();
            Thread.Sleep(500);

            
            try
            {
                List<bool> erg_list = new List<bool>();
                
                // buffer_daten holds the offsets and buffer_daten_1 the gains, two bytes per range
                // in this order: bytes 0–1 for 0x17 through bytes 8–9 for 0x13, and bytes 10–11
                // for the single point.
                byte[] buffer_daten = new byte[12];
                byte[] buffer_daten_1 = new byte[12];
                // gain_adj and offset_ADJ carry over between ranges through ref. When
                // berechnung_Ohm rejects a pair it leaves them unchanged, so that slot receives
                // the previous range's words, zero for the first range, while a false goes into
                // erg_list.
                ushort gain_adj = 0;
                short offset_ADJ = 0;

                int x93_value1 = 0;
                int x93_value2 = 0;
                bool ergebnis_berechnung = false;


                // This reset with (false, false, true, 2, 4) is the one both calibration steps
                // use. Index 24 records a pass once IO-Link is ready again.
                prf_allg.reset_device(false,false,true,2,4);
                prf_allg.wait_IO_Link_ready();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                pruef_index++;
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4);
                bool factory = prf_allg.factorymode_open(prf_allg.get_toleranz(pruef_index).Item4);
                // Index 25 records the factory-mode state read back through ioLinkdevice, not the
                // return value of factorymode_open.
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ioLinkdevice.istEntriegelt(gerate.dev_IOlink), ""));

                prf_allg.wait_IO_Link_ready(3000);
                pruef_index++;
                // set_speise_ohm disables the calibrator, and lese_temperatur_raw_idx93 enables it
                // again after setting the resistance.
                set_speise_ohm(true, true, true, true);
                // Parameters 68 and 69 are this range's two resistances. Converted to int with
                // rounding to nearest, the same values are the reference points passed to
                // berechnung_Ohm.
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x17 }, new byte[] { 0x02 }, prf_allg.get_paramter(68)/*200*/,ref x93_value1));
                pruef_index ++;
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x17 }, new byte[] { 0x02 }, prf_allg.get_paramter(69)/*3800*/,ref x93_value2));
                pruef_index ++;
                ergebnis_berechnung= berechnung_Ohm(Convert.ToInt32(prf_allg.get_paramter(68)), Convert.ToInt32(prf_allg.get_paramter(69)), x93_value1, x93_value2, 1,ref gain_adj,ref offset_ADJ);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + gain_adj.ToString()+ " und OFFSETadj: " + offset_ADJ.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_berechnung, ""));
                // BitConverter gives little-endian bytes on common hosts, so reversing puts the
                // high byte first. Gain 32768 becomes 80 00, and offset 100 becomes 00 64.
                byte[] current_first_gain_adj = BitConverter.GetBytes(gain_adj);
                Array.Reverse(current_first_gain_adj);
                byte[] current_first_temp_out = BitConverter.GetBytes(offset_ADJ);
                Array.Reverse(current_first_temp_out);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + current_first_gain_adj.ToString() + " und OFFSETadj: " + current_first_temp_out.ToString());
                buffer_daten_1[0]= current_first_gain_adj[0];
                buffer_daten_1[1] = current_first_gain_adj[1];
                buffer_daten[0] = current_first_temp_out[0];
                buffer_daten[1] = current_first_temp_out[1];
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(buffer_daten_1));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(buffer_daten));

                pruef_index += 1;
                set_speise_ohm(true, true, true, true);
                // This block and the next three repeat the pattern: 0x16 with gain 2 (parameters
                // 70, 71), 0x15 with gain 4 (72, 73), 0x14 with gain 8 (74, 75) and 0x13 with gain
                // 16 (76, 77). They fill slots 2–3 through 8–9.
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x16 }, new byte[] { 0x02 }, prf_allg.get_paramter(70)/*100*/, ref x93_value1));
                pruef_index ++;
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x16 }, new byte[] { 0x02 }, prf_allg.get_paramter(71)/*1900*/,ref x93_value2));
                pruef_index ++;
                ergebnis_berechnung = berechnung_Ohm(Convert.ToInt32(prf_allg.get_paramter(70)), Convert.ToInt32(prf_allg.get_paramter(71)), x93_value1, x93_value2, 2, ref gain_adj, ref offset_ADJ);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + gain_adj.ToString() + " und OFFSETadj: " + offset_ADJ.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_berechnung, ""));
                byte[] current_secund_gain_adj = BitConverter.GetBytes(gain_adj);
                Array.Reverse(current_secund_gain_adj);
                byte[] current_secund_temp_out = BitConverter.GetBytes(offset_ADJ);
                Array.Reverse(current_secund_temp_out);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + current_secund_gain_adj.ToString() + " und OFFSETadj: " + current_secund_temp_out.ToString());
                buffer_daten_1[2] = current_secund_gain_adj[0];
                buffer_daten_1[3] = current_secund_gain_adj[1];
                buffer_daten[2] = current_secund_temp_out[0];
                buffer_daten[3] = current_secund_temp_out[1];
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(buffer_daten_1));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(buffer_daten));

                pruef_index += 1;
                set_speise_ohm(true, true, true, true);
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x15 }, new byte[] { 0x02 }, prf_allg.get_paramter(72)/*40*/, ref x93_value1));
                pruef_index ++;
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x15 }, new byte[] { 0x02 }, prf_allg.get_paramter(73)/*760*/,ref x93_value2));
                pruef_index ++;
                ergebnis_berechnung = berechnung_Ohm(Convert.ToInt32(prf_allg.get_paramter(72)), Convert.ToInt32(prf_allg.get_paramter(73)), x93_value1, x93_value2, 4, ref gain_adj, ref offset_ADJ);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + gain_adj.ToString() + " und OFFSETadj: " + offset_ADJ.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_berechnung, ""));
                byte[] current_third_gain_adj = BitConverter.GetBytes(gain_adj);
                Array.Reverse(current_third_gain_adj);
                byte[] current_third_temp_out = BitConverter.GetBytes(offset_ADJ);
                Array.Reverse(current_third_temp_out);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + BitConverter.ToString(current_third_gain_adj) +" und OFFSETadj: " + BitConverter.ToString(current_third_temp_out));
                buffer_daten_1[4] = current_third_gain_adj[0];
                buffer_daten_1[5] = current_third_gain_adj[1];
                buffer_daten[4] = current_third_temp_out[0];
                buffer_daten[5] = current_third_temp_out[1];
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(buffer_daten_1));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(buffer_daten));

                pruef_index += 1;
                set_speise_ohm(true, true, true, true);
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x14 }, new byte[] { 0x02 }, prf_allg.get_paramter(74)/*20*/,ref x93_value1));
                pruef_index ++;
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x14 }, new byte[] { 0x02 }, prf_allg.get_paramter(75)/*380*/,ref x93_value2));
                pruef_index ++;
                ergebnis_berechnung = berechnung_Ohm(Convert.ToInt32(prf_allg.get_paramter(74)), Convert.ToInt32(prf_allg.get_paramter(75)), x93_value1, x93_value2, 8, ref gain_adj, ref offset_ADJ);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + gain_adj.ToString() + " und OFFSETadj: " + offset_ADJ.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_berechnung, ""));
                byte[] current_fourth_gain_adj = BitConverter.GetBytes(gain_adj);
                Array.Reverse(current_fourth_gain_adj);
                byte[] current_fourth_temp_out = BitConverter.GetBytes(offset_ADJ);
                Array.Reverse(current_fourth_temp_out);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + BitConverter.ToString(current_fourth_gain_adj) + " und OFFSETadj: " + BitConverter.ToString(current_fourth_temp_out));
                buffer_daten_1[6] = current_fourth_gain_adj[0];
                buffer_daten_1[7] = current_fourth_gain_adj[1];
                buffer_daten[6] = current_fourth_temp_out[0];
                buffer_daten[7] = current_fourth_temp_out[1];
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(buffer_daten_1));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(buffer_daten));

                pruef_index += 1;
                set_speise_ohm(true, true, true, true);
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x13 }, new byte[] { 0x02 }, prf_allg.get_paramter(76)/*55*/,ref x93_value1));
                pruef_index ++;
                erg_list.AddRange(lese_temperatur_raw_idx93(ref pruef_index, new byte[] { 0x13 }, new byte[] { 0x02 }, prf_allg.get_paramter(77)/*145*/, ref x93_value2));
                pruef_index ++;
                ergebnis_berechnung = berechnung_Ohm(Convert.ToInt32(prf_allg.get_paramter(76)), Convert.ToInt32(prf_allg.get_paramter(77)), x93_value1, x93_value2, 16, ref gain_adj, ref offset_ADJ);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + gain_adj.ToString() + " und OFFSETadj: " + offset_ADJ.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergebnis_berechnung, ""));
                byte[] current_fith_gain_adj = BitConverter.GetBytes(gain_adj);
                Array.Reverse(current_fith_gain_adj);
                byte[] current_fith_temp_out = BitConverter.GetBytes(offset_ADJ);
                Array.Reverse(current_fith_temp_out);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + BitConverter.ToString(current_fith_gain_adj) + " und OFFSETadj: " + BitConverter.ToString(current_fith_temp_out));
                buffer_daten_1[8] = current_fith_gain_adj[0];
                buffer_daten_1[9] = current_fith_gain_adj[1];
                buffer_daten[8] = current_fith_temp_out[0];
                buffer_daten[9] = current_fith_temp_out[1];
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(buffer_daten_1));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(buffer_daten));

                pruef_index += 1;
                Hauptfenster.add_debug_log("Stelle Kalibrator auf Wert: " + prf_allg.get_paramter(78).ToString());
                // For the single point the calibrator is set to parameter 78 directly, and relay
                // 1_2 is closed after the tolerance wait.
                gerate.dev_kalibrator.setOhmAusgang(prf_allg.get_paramter(78));
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));            
                gerate.dev_kalibrator.setOutputEnable();
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4);
               
                
                prf_allg.set_relais_1_2(true);


                pruef_index++;
                Hauptfenster.add_debug_log("Update register idx_44");
                // switch_mode gets an extra third argument, 3, here, unlike the per-range calls.
                double ret_ergebnis = prf_allg.switch_mode(new byte[] { 0x14 }, prf_allg.get_toleranz(pruef_index).Item4, 3);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ret_ergebnis, ""));

                pruef_index++;
                Hauptfenster.add_debug_log("Update register idx_48");
                prf_allg.write_io_link(0x48, 0, new byte[] { 0x01 });
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4, "Warten nach Schreiben");
                byte[] rcv_0x48 = new byte[2];
                gerate.dev_IOlink.ReadDeviceData(0x48, 0, ref rcv_0x48);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, rcv_0x48[0], ""));
                pruef_index++;
                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4," bis Messung startet.");
                // The aux ADC is averaged over parameter 91 readings spaced parameter 92 ms apart.
                // berechnung_Ohm_single turns the mean into an offset paired with the gain word
                // for exactly 1.0.
                x93_value1 = read_aux_adc_raw_value_MW(Convert.ToInt32(prf_allg.get_paramter(91)), Convert.ToInt32(prf_allg.get_paramter(92)));
                pruef_index++;
                berechnung_Ohm_single(x93_value1, ref gain_adj, ref offset_ADJ);
       
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + gain_adj.ToString() + " und OFFSETadj: " + offset_ADJ.ToString());
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                byte[] current_sixth_gain_adj = BitConverter.GetBytes(gain_adj);
                Array.Reverse(current_sixth_gain_adj);
                byte[] current_sixth_temp_out = BitConverter.GetBytes(offset_ADJ);
                Array.Reverse(current_sixth_temp_out);
                Hauptfenster.add_debug_log("Ergbnis: Faktor GAINadj: " + BitConverter.ToString(current_sixth_gain_adj) + " und OFFSETadj: " + BitConverter.ToString(current_sixth_temp_out));
                buffer_daten_1[10] = current_sixth_gain_adj[0];
                buffer_daten_1[11] = current_sixth_gain_adj[1];
                buffer_daten[10] = current_sixth_temp_out[0];
                buffer_daten[11] = current_sixth_temp_out[1];
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher GAIN_0x66: " + BitConverter.ToString(buffer_daten_1));
                Hauptfenster.add_debug_log("Ergbnis: Zwischenspeicher Offset_0x63: " + BitConverter.ToString(buffer_daten));

                // The index is set to 62 for the three writes, whatever value the counting above
                // reached.
                pruef_index = 62;
                Hauptfenster.add_debug_log("Speichern der Offset-Werte in 0x64");
                // The bool from write_io_link is recorded for each write, so any failed write
                // fails the step.
                bool ergbnis_write = prf_allg.write_io_link(0x64, 0, buffer_daten);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergbnis_write, ""));
                pruef_index++;
                Hauptfenster.add_debug_log("Speichern der Gain-Werte in 0x67");
                ergbnis_write = prf_allg.write_io_link(0x67, 0, buffer_daten_1);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergbnis_write, ""));
                pruef_index++;
                Hauptfenster.add_debug_log("Im Eeprom sichern");
                byte[] data = { 0xA5 };
                // The 0xA5 written to 0x61 commits the data. The tolerance delay of index 64 then
                // passes before the test is reset.
                ergbnis_write = prf_allg.write_io_link(0x61, 0, data);
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, ergbnis_write, ""));


                prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4," bis Speicherung durchgeführt ist.");

                prf_allg.pruefung_reset();

                for (int i = 0; i < erg_list.Count; i++)
                {
                    if (erg_list[i] == false)
                        return false;
                }
                return true;
            }



            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// Fits raw counts to resistance from two points. Each count is divided by adc_gain,
        /// multiplied by the constant and negated. Then GAIN = (P2 − P1) / (M2 − M1) and OFFSET =
        /// P1 − M1 × GAIN. For P1 = 200, P2 = 3800, M1 = 199.9 and M2 = 3799.9, GAIN = 3600 / 3600
        /// = 1.0 and OFFSET = 0.1.
        /// </summary>
        bool berechnung_Ohm(int Messpunkt1, int Messpunkt2, int raw_value1, int raw_value2, int adc_gain,ref ushort GAINadj,ref short OFFSETadj)
        {
            double M1_Ergebnis = ((double)raw_value1 / adc_gain) * 0.0004792213439941406 * -1;
            double M2_Ergebnis = ((double)raw_value2 / adc_gain) * 0.0004792213439941406 * -1;
            Hauptfenster.add_debug_log("berechnung: Messpunkt1: " + Messpunkt1.ToString() + " Messwert1: " + M1_Ergebnis.ToString() + " Messpunkt2: " + Messpunkt2.ToString() + " Messwert2: " + M2_Ergebnis.ToString());

            double GAIN = (Messpunkt2 - Messpunkt1) / (M2_Ergebnis - M1_Ergebnis);
            double OFFSET = Messpunkt1 - M1_Ergebnis * GAIN;
            // Only 0.99 < GAIN < 1.01 passes. Outside that band the ref outputs stay untouched and
            // false is returned. Equal readings at different points give an infinite GAIN, which
            // this check rejects.
            if (GAIN >= 1.01 || GAIN <= 0.99)
                return false;

            
            Hauptfenster.add_debug_log("berechnung: GAIN: " + GAIN.ToString() + " OFFSET: " +  OFFSET.ToString() );

            // GAINadj spreads the band over roughly 0 to 65535 with 1.0 at 32768: GAIN 1.0 gives
            // 0.01 × 100 × 32768 = 32768, and 0.995 gives 16384. OFFSETadj is OFFSET in
            // thousandths, so 0.1 becomes 100. Convert.ToInt16 throws OverflowException beyond
            // ±32.767, and the calling step's catch then fails it.
            GAINadj = Convert.ToUInt16((GAIN - 0.99) * 100 * 32768);
            OFFSETadj = Convert.ToInt16(OFFSET * 1000);

            Hauptfenster.add_debug_log("berechnung: GAINadj: " + GAINadj.ToString() + " OFFSETadj: " + OFFSETadj.ToString());



            return true;
        }
        /// <summary>
        /// Offset-only variant. The reading is scaled as in berechnung_Ohm with gain 1, the offset
        /// is its negation, and GAINadj is fixed at 32768, the word for a gain of 1.0. For raw
        /// 1000, M1 = −0.479, OFFSET = 0.479 and OFFSETadj = 479.
        /// </summary>
        void berechnung_Ohm_single( int raw_value1, ref ushort GAINadj, ref short OFFSETadj)
        {
            double M1_Ergebnis = ((double)raw_value1 / 1) * 0.0004792213439941406 * -1;

            double OFFSET = 0 - M1_Ergebnis;

            GAINadj = 32768;
            OFFSETadj = Convert.ToInt16(OFFSET * 1000);
        }

        /// <summary>
        /// Uses the default factor 0.1, as every range except 0x13 does.
        /// </summary>
        List<bool> lese_temperatur(ref int pruefnr,byte[] idx_44,byte[] idx_48,double soll_value, double ohm_ausgabe)
        {
            return lese_temperatur(ref pruefnr, idx_44, idx_48, soll_value, ohm_ausgabe, 0.1);
        }

        /// <summary>
        /// Check point after calibration. Like the raw variant it sets and enables the calibrator
        /// and brings 0x44 and 0x48 to the wanted values, but with 0x44 first. It then records the
        /// process value in °C and, unless soll_value is −9999, the deviation soll_value − value
        /// under the next index. For soll −190 and a reading of −189.6, it records −0.4. pruefnr
        /// ends two to four indices past its start.
        /// </summary>
        List<bool> lese_temperatur(ref int pruefnr, byte[] idx_44, byte[] idx_48,double soll_value, double ohm_ausgabe,double umrechnungsfaktor)
        {
            double value = 0;
            List<bool> reterg = new List<bool>();
            Hauptfenster.add_debug_log("Stelle Kalibrator auf Wert: " + ohm_ausgabe.ToString());
            gerate.dev_kalibrator.setOhmAusgang(ohm_ausgabe);
            
            reterg.Add(prf_allg.add_pruefergebnis(pruefnr, true, ""));
            gerate.dev_kalibrator.setOutputEnable();
            prf_allg.warten( prf_allg.get_toleranz(pruefnr).Item4);

            Hauptfenster.add_debug_log("lese_temperatur() - Prüfe idx_44");
            byte[] rcv_0x44 = new byte[2];
            gerate.dev_IOlink.ReadDeviceData(0x44, 0, ref rcv_0x44);
            if (rcv_0x44[0] != idx_44[0])
            {
                pruefnr++;
                Hauptfenster.add_debug_log("lese_temperatur() - Update register idx_44");
                double ret_ergebnis = prf_allg.switch_mode(idx_44,prf_allg.get_toleranz(pruefnr).Item4);
                reterg.Add(prf_allg.add_pruefergebnis(pruefnr, ret_ergebnis, ""));
            }


            Hauptfenster.add_debug_log("lese_temperatur() - Prüfe idx_48");
            byte[] rcv_0x48 = new byte[2];
            gerate.dev_IOlink.ReadDeviceData(0x48, 0, ref rcv_0x48);
            if (rcv_0x48[0] != idx_48[0])
            {
                pruefnr++;
                Hauptfenster.add_debug_log("lese_temperatur() - Update register idx_48");
                // Unlike the raw variant, there is no wait between writing 0x48 and reading it
                // back.
                prf_allg.write_io_link(0x48, 0, idx_48);
                gerate.dev_IOlink.ReadDeviceData(0x48, 0, ref rcv_0x48);
                reterg.Add(prf_allg.add_pruefergebnis(pruefnr, Convert.ToDouble( rcv_0x48[0].ToString()), ""));
            }




            pruefnr++;
            prf_allg.warten(prf_allg.get_toleranz(pruefnr).Item4," bis Messung startet.");
            value = read_prozessdaten_value_in_Celius(umrechnungsfaktor);
            reterg.Add(prf_allg.add_pruefergebnis(pruefnr, value, "°C"));

            if(soll_value != -9999) 
            {
                pruefnr++;
              double diff_ergebnis=  soll_value - value;
              Hauptfenster.add_debug_log("lese_temperatur() - Abweichung in Grad: " + diff_ergebnis.ToString());
              reterg.Add(prf_allg.add_pruefergebnis(pruefnr, diff_ergebnis,"°C"));

            }



            return reterg;
        }
        /// <summary>
        /// Checks the calibration, starting at index 65. After a reset it reads each range at two
        /// check resistances in four-wire mode (0x48 = 2), expecting −190 and 840 for 0x17 to 0x14,
        /// and −110 and 120 with factor 0.01 for 0x13. It then repeats range 0x14 in three-wire
        /// mode with pin 4 open. A second reset follows, and the byte then found in 0x48 is
        /// recorded last.
        /// </summary>
        private bool pruefung_9_0_0_Check_Kalibrierung(bool einzelschritt)
        {

            int pruef_index = 65;

            System.Windows.Forms.ListViewItem pruef = new System.Windows.Forms.ListViewItem();

            double strom = prf_allg.get_paramter(57);
            double spannung = prf_allg.get_paramter(58);

            Hauptfenster.add_debug_log("pruefung_8_0_0_Kalibrierung: Setze Spannung:" + spannung.ToString() + " und Strom:" + strom.ToString());
            gerate.dev_netzteil.setSpannung(spannung, 0);
            gerate.dev_netzteil.setStrom(strom, 0);


            Hauptfenster.add_debug_log("Schalte Matrix");
            string message = "";

            if (einzelschritt)
            {
                gerate.dev_netzteil.PowerOff(0);
                gerate.dev_matrix.Identifikation(ref message);
                gerate.dev_matrix.Reset();
            }

            set_power_master_ground(1, true);
            set_power_master_pruefling(2, -1, true);

            Hauptfenster.add_debug_log("Schalte Netzteil Kanal 0 ein");
            gerate.dev_netzteil.PowerOn(0);
            Hauptfenster.add_debug_log("Warten auf IO-Link Ready");
            prf_allg.wait_IO_Link_ready();
            Thread.Sleep(500);


            try
            {
                List<bool> erg_list = new List<bool>();


                prf_allg.reset_device(false, false, true, 2, 4);
                prf_allg.wait_IO_Link_ready();
                erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                {
                    set_speise_ohm(true, true, true, true);
                    pruef_index++;
                    // Each call consumes a varying number of indices through ref, and the ++
                    // between calls moves past the last one it used.
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x17 }, new byte[] { 0x02 },-190, prf_allg.get_paramter(79)/*200*/));
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x17 }, new byte[] { 0x02 }, 840, prf_allg.get_paramter(80)/*3800*/));

                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x16 }, new byte[] { 0x02 },-190, prf_allg.get_paramter(81)/*100*/));
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x16 }, new byte[] { 0x02 },840, prf_allg.get_paramter(82)/*1900*/));

                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x15 }, new byte[] { 0x02 },-190, prf_allg.get_paramter(83)/*40*/));
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x15 }, new byte[] { 0x02 },840, prf_allg.get_paramter(84)/*760*/));

                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x14 }, new byte[] { 0x02 }, -190, prf_allg.get_paramter(85)/*20*/));
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x14 }, new byte[] { 0x02 },      840, prf_allg.get_paramter(86)/*380*/));

                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x13 }, new byte[] { 0x02 },        -110, prf_allg.get_paramter(87)/*55*/,0.01));
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x13 }, new byte[] { 0x02 },       120, prf_allg.get_paramter(88)/*145*/,0.01));
                    Hauptfenster.add_debug_log("3-LeiterMessunge, Öffne Pin 4");
                    // Opening pin 4 here and requesting 0x48 = 1 in the next two calls gives the
                    // three-wire case on range 0x14.
                    set_speise_ohm(true, true, true, false);
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x14 }, new byte[] { 0x01 }, -190, prf_allg.get_paramter(89)/*20*/));
                    pruef_index++;
                    erg_list.AddRange(lese_temperatur(ref pruef_index, new byte[] { 0x14 }, new byte[] { 0x01 },     840, prf_allg.get_paramter(90)/*380*/));

                    set_speise_ohm(false, false, false, false);
                    pruef_index++;
                    // After this reset, the byte in 0x48 shows which wiring mode the module then
                    // holds. It is recorded for the tolerance entry of this index.
                    prf_allg.reset_device(false, false, true, 2, 4);
                    prf_allg.wait_IO_Link_ready();
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, true, ""));
                    prf_allg.warten(prf_allg.get_toleranz(pruef_index).Item4," Warten bis bereit.");
                    pruef_index++;
                    byte[] rcv_0x48 = new byte[2];
                    gerate.dev_IOlink.ReadDeviceData(0x48, 0, ref rcv_0x48);
                    erg_list.Add(prf_allg.add_pruefergebnis(pruef_index, rcv_0x48[0], ""));
                    
                }





                // The test is reset before the results are scanned, so the reset happens whether
                // or not a point failed.
                prf_allg.pruefung_reset();

                for (int i = 0; i < erg_list.Count; i++)
                {
                    if (erg_list[i] == false)
                        return false;
                }
                return true;
            }

            catch (Exception e)
            {
                prf_allg.pruefung_reset();
                MessageBox.Show("Fehler in Funktion: " + System.Reflection.MethodBase.GetCurrentMethod().Name.ToString() + ": \n" + e.Message, "Interner Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        #endregion
    }
}
