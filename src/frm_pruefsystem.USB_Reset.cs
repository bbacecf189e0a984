/*
 * Removes serial-port devices whose devcon listing line contains a configured name, and can
 * optionally have Windows re-detect hardware afterwards, by running devcon.exe through cmd.exe
 * under a configured user account. rest_com_port and del_comport follow the same sequence:
 * disconnect the IO-Link master, add a yellow "in progress" row to lst_gruppe, call
 * reset_com_port, turn that row green or red, then reconnect. reset_com_port does nothing unless
 * reset_usb_port is true, and the menu click sets that flag only for the length of one run. A
 * password-gated menu item flips re_abgleich, and Dispose releases the designer components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection; // Anwendungsinformationen wie Version holen
using System.Runtime.InteropServices;   //DLLImport
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Pruefsystem;

namespace Pruefsystem {
    public partial class frm_pruefsystem : Form {
        #region Menu


        #region Test-Menu
        // Reset-USB-Port
        private void rest_com_port()
        {
            // Without the flag the master is left connected and no row is shown.
            if (!reset_usb_port)
                return;

            add_debug_log("del_comport");
            try{
                add_debug_log("Disconnect Master");
                // The master is disconnected before its device is removed; a failure here is only
                // logged, and the reset still goes ahead.
                hwd_schrank_geraete.dev_IOlink.Disconnect();

            }catch{
                add_debug_log("rFehler Disconnect Master");
            }

            //Nutzerinformation
            ListViewItem lvi1 = new ListViewItem();
            lvi1.Text = "USB-Port Reset";
            lvi1.SubItems.Add("Bearbeitung");
            lvi1.BackColor = System.Drawing.Color.Yellow;
            lst_gruppe.Items.Add(lvi1);
            lst_gruppe.EnsureVisible(lst_gruppe.Items.Count - 1); //Scrollt an letzte Stelle
            // reset_com_port blocks the UI thread with WaitForExit and Sleep, so pending messages
            // are pumped here to paint the yellow row first.
            Application.DoEvents(); // erzwinge Ausführung Grafik
                                    //              A) Entfernen des USB-Gerätes
            bool ok = reset_com_port(true);
            //aktualisiere Anzeige lst_ergebnis
            lst_gruppe.Items.Remove(lvi1);
            // Clearing the subitems leaves only the text and one status subitem, and re-adding the
            // item puts the result row at the end of the list.
            lvi1.SubItems.Clear();
            lvi1.Text = "USB-Port Reset";
            lvi1.SubItems.Add(ok ? "abgeschlossen" : "fehlerhaft");
            lvi1.BackColor = ok ? System.Drawing.Color.YellowGreen : System.Drawing.Color.Red;
            lst_gruppe.Items.Add(lvi1);
            lst_gruppe.EnsureVisible(lst_gruppe.Items.Count - 1); //Scrollt an letzte Stelle

            try{
                // The reconnect is tried even when the removal failed; the row above shows it.
                add_debug_log("Connect Master");
                hwd_schrank_geraete.dev_IOlink.Connect();

            }catch{
                add_debug_log("Fehler Connect Master");
            }
        }
        //über Optionen gestarteter Testlauf
        private void del_comport()
        {
            add_debug_log("START");
            // Unlike rest_com_port, this passes rescan false, so removed devices are not
            // re-detected. START and STOP bracket the run in the debug log.
            if (!reset_usb_port)
            {
                add_debug_log("Ueberspringen");
                return;
            }
            try{
                add_debug_log("Disconnect Master");
                hwd_schrank_geraete.dev_IOlink.Disconnect();

            }catch{
                add_debug_log("Fehler Disconnect Master");
            }

            //Nutzerinformation
            ListViewItem lvi1 = new ListViewItem();
            lvi1.Text = "USB-Port entfernen";
            lvi1.SubItems.Add("Bearbeitung");
            lvi1.BackColor = System.Drawing.Color.Yellow;
            lst_gruppe.Items.Add(lvi1);
            Application.DoEvents(); // erzwinge Ausführung Grafik
            lst_gruppe.EnsureVisible(lst_gruppe.Items.Count - 1); //Scrollt an letzte Stelle

            //              A) Entfernen des USB-Gerätes
            bool ok = reset_com_port(false);

            //aktualisiere Anzeige lst_ergebnis
            lst_gruppe.Items.Remove(lvi1);
            lvi1.SubItems.Clear();
            lvi1.Text = "USB-Port entfernen";
            lvi1.SubItems.Add(ok ? "abgeschlossen" : "fehlerhaft");
            lvi1.BackColor = ok ? System.Drawing.Color.YellowGreen : System.Drawing.Color.Red;
            lst_gruppe.Items.Add(lvi1);
            lst_gruppe.EnsureVisible(lst_gruppe.Items.Count - 1); //Scrollt an letzte Stelle

            try{
                add_debug_log("Connect Master");
                hwd_schrank_geraete.dev_IOlink.Connect();

            }catch{
                add_debug_log("Fehler Connect Master");
            }
            add_debug_log("STOP");
        }

        //optional rescan um COM-Port erneut zu Installieren oder fertig löschen
        //erst aktiv wenn reset_usb_port == true;
        private unsafe bool reset_com_port(bool rescan)
        {
            // Returns false, so callers show a red row if they reach this call with the flag off.
            if (!reset_usb_port)
                return false;

            add_debug_log(" Start");
            add_debug_log("Erstelle Zugangsinformationen");
            // Erzeuge Login Informationen CMD
            SecureString str;
            // fixed pins the password string so its characters can be copied into a SecureString.
            // The string is made read-only because the same instance is given to both Process
            // objects below.
            fixed (char* pw = reset_usb_user_passwort)
            {
                str = new SecureString(pw, reset_usb_user_passwort.Length);
                str.MakeReadOnly();
            }

            try
            {
                // C:\Temp is the working directory for both processes and holds Ports.txt and
                // ausgabe.txt.
                if(!Directory.Exists("C:\\Temp\\"))
                    Directory.CreateDirectory("C:\\Temp\\");

                add_debug_log("Scanne alle Ports");
                Application.DoEvents();
                Thread.Sleep(100);  //Wartezeit für grafikausgabe message
                Process process = new Process();
            process.StartInfo.WorkingDirectory = @"C:\Temp\";
                process.StartInfo.UserName = reset_usb_user_name;
                process.StartInfo.Password = str;
                process.StartInfo.FileName = "cmd.exe";
                // cmd /C is used because the > redirection into Ports.txt is a shell feature.
                // devcon itself does not perform it.
                process.StartInfo.Arguments = " /C C:\\devcon.exe findall =ports > C:\\Temp\\Ports.txt";
                process.StartInfo.UseShellExecute = false;
                process.Start();
                // Ports.txt is read only after devcon has written it.
                process.WaitForExit();
                process.Dispose();
            }catch (Exception ex){
                add_debug_log("Fehler Scanne Ports: " + ex.Message);
                // If the scan fails, the method returns before reading, so an older Ports.txt is
                // not used.
                return false;
            }
            Application.DoEvents();

            try{
                //              B) öffne Ports.txt
                add_debug_log("öffne Ports");
                string[] ports = System.IO.File.ReadAllLines("C:\\Temp\\Ports.txt");
                Application.DoEvents();

                // One Process object is reused for each removal and for the rescan. Only Arguments
                // changes between starts.
                Process proc_kill_com = new Process();
                proc_kill_com.StartInfo.WorkingDirectory = @"C:\Temp\";
                proc_kill_com.StartInfo.FileName = "cmd.exe";
                proc_kill_com.StartInfo.UserName = reset_usb_user_name;
                proc_kill_com.StartInfo.Password = str;
                proc_kill_com.StartInfo.UseShellExecute = false;

                //Lösche Controllport
                //              C) hole Instanz Controllport
                for(int i = 0; i < ports.Count(); i++){
                        // The first space- or tab-separated token of a line is taken as the device
                        // instance ID.
                        string[] interne_id = ports[i].Split(new char[] { ' ' , '\t'});
                        interne_id[0] = interne_id[0].Replace(" ","");

                        // For example, an ID "USB\VID_1234&PID_5678\XYZ" splits on backslash and
                        // ampersand into USB, VID_1234, PID_5678 and XYZ. Segment [1] is then
                        // VID_1234, so the removal pattern becomes *VID_1234* and matches every
                        // device whose ID contains it. If an ID has no separator, [1] throws and
                        // the outer catch returns false.
                        string[] interne_id_u = interne_id[0].Split(new char[] { '\\' , '\t', '&'});
                        //              D) Lösche Controllport
                        if (ports[i].Contains(reset_usb_port_name)){
                            // The segment is spliced into a cmd command line. Segments containing
                            // shell metacharacters are skipped, so cmd does not interpret them.
                            if (interne_id_u[1].IndexOfAny(new char[] { '&', '|', '<', '>', '^', '"', '%' }) >= 0)
                                continue;
                            add_debug_log("Lösche: \t\"" + ports[i] + "\"");
                            // ausgabe.txt is relative to the working directory, C:\Temp, which is
                            // where it is read back from.
                            proc_kill_com.StartInfo.Arguments = " /C C:\\devcon.exe remove *" + interne_id_u[1] + "* > ausgabe.txt";
                            proc_kill_com.Start();
                            Application.DoEvents();
                            // Waiting makes sure devcon has finished writing ausgabe.txt before it
                            // is read.
                            proc_kill_com.WaitForExit();
                            add_debug_log("Antwort von devcon.exe: \t \"" + System.IO.File.ReadAllText("C:\\Temp\\ausgabe.txt") + "\"");
                        }
                    }
                    Application.DoEvents();
                    // A pause after all removals, before an optional rescan or before returning.
                    Thread.Sleep(2000);
                    //              F) rescan
                    if (rescan)
                    {
                        add_debug_log("Rescan USB");
                        proc_kill_com.StartInfo.Arguments = " /C C:\\devcon.exe rescan";
                        // The rescan process is not waited on; the fixed 10 s sleep stands in for
                        // its completion.
                        proc_kill_com.Start();
                        Thread.Sleep(10000);
                    }
                proc_kill_com.Dispose();
                add_debug_log("Fertig");
                return true;
            }catch (Exception ex){
                add_debug_log("Fehler USB-Port: " + ex.Message);
                return false;
            }

        }
        /// <summary>
        /// The item is disabled because DoEvents inside the run could otherwise let it be clicked
        /// again. The flag is forced to false afterwards, whatever its value was before.
        /// </summary>
        private void TSM_Reset_USB_PORT_Click(object sender, EventArgs e) {
            TSM_Reset_USB_PORT.Enabled = false;
            reset_usb_port = true;
            del_comport();
            reset_usb_port = false;
            TSM_Reset_USB_PORT.Enabled = true;
        }

        #endregion

        private void statusStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {

        }


        #endregion

        /// <summary>
        /// Each confirmed password entry flips re_abgleich, so two successful entries restore the
        /// previous state. Cancelling leaves it unchanged and shows an error.
        /// </summary>
        private void TSM_Abgleich_erzwingen_Click(object sender, EventArgs e)
        {
            TSM_Abgleich_erzwingen.Enabled = false;
            
            frm_passwort frm = new frm_passwort(this, passwd);
            if (frm.ShowDialog() == DialogResult.OK)
            {
                if (!re_abgleich)
                    re_abgleich = true;
                else
                    re_abgleich = false;
            }
            else
            {
                MessageBox.Show("Zugang verweigert!", "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            TSM_Abgleich_erzwingen.Enabled = true;
            return;
        }

        /// <summary>
        /// Releases the designer-created components, then lets the Form base class dispose the
        /// window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
