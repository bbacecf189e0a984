/*
 * Lists the main window's devices with their address and connection status, and lets the user
 * query them again before continuing. Load and the re-check button both refresh through the main
 * window and then redraw the list with anzeigen. That same redraw decides whether OK is enabled,
 * so the button's state always follows the latest query.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Pruefsystem
{
    /// <summary>
    /// Gerätecheck: zeigt Gerät, Adresse und Status aus den Listen des Hauptfensters. OK ist nur
    /// freigegeben, wenn aktu_geraete_status alle Geräte als verbunden meldet (im Debug immer).
    /// aktualisieren fragt die Geräte beim Öffnen neu ab.
    /// </summary>
    public class frm_device_check : Form
    {
        private readonly frm_pruefsystem frm;
        private readonly bool aktualisieren;
        private ListView lst_geraete;
        private Button btn_ok;

        public frm_device_check(frm_pruefsystem frm, bool aktualisieren)
        {
            this.frm = frm;
            this.aktualisieren = aktualisieren;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            lst_geraete = new ListView { View = View.Details, FullRowSelect = true, Location = new Point(12, 12), Size = new Size(660, 180) };
            lst_geraete.Columns.Add("Gerät", 230);
            lst_geraete.Columns.Add("Adresse", 160);
            lst_geraete.Columns.Add("Status", 260);
            Button btn_pruefen = new Button { Text = "Erneut prüfen", Location = new Point(12, 205), Size = new Size(120, 28) };
            btn_ok = new Button { Text = "OK", Location = new Point(472, 205), Size = new Size(95, 28), DialogResult = DialogResult.OK };
            Button btn_abbrechen = new Button { Text = "Abbrechen", Location = new Point(577, 205), Size = new Size(95, 28), DialogResult = DialogResult.Cancel };
            btn_pruefen.Click += btn_pruefen_Click;
            Controls.AddRange(new Control[] { lst_geraete, btn_pruefen, btn_ok, btn_abbrechen });
            Text = "Gerätecheck";
            ClientSize = new Size(684, 245);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = btn_abbrechen;
            Load += frm_device_check_Load;
        }

        private void frm_device_check_Load(object sender, EventArgs e)
        {
            if (aktualisieren) frm.aktu_geraete_status(false);
            anzeigen();
        }

        private void btn_pruefen_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            frm.aktu_geraete_status(false);
            anzeigen();
            Cursor = Cursors.Default;
        }

        private void anzeigen()
        {
            lst_geraete.Items.Clear();
            // The main window's device, address and status lists are paired by index. A device
            // with no address entry shows "USB", and one with no status gets an empty status and a
            // red row.
            for (int i = 0; i < frm.device.Items.Count; i++)
            {
                ListViewItem item = new ListViewItem(frm.device.Items[i].ToString());
                item.SubItems.Add(i < frm.device_ip.Items.Count ? frm.device_ip.Items[i].ToString() : "USB");
                string status = i < frm.device_status.Items.Count ? frm.device_status.Items[i].ToString() : "";
                item.SubItems.Add(status);
                // Only this exact status string turns a row green; any other text, including an
                // empty one, shows red.
                item.BackColor = status == "Verbindung hergestellt" ? Color.YellowGreen : Color.Red;
                lst_geraete.Items.Add(item);
            }
            // Here the call is used only for its return value. A failed device therefore keeps OK
            // disabled until a later re-check succeeds.
            btn_ok.Enabled = frm.aktu_geraete_status(true);
        }
    }
}
