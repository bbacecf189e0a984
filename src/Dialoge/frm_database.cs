/*
 * Reads test results from a PostgreSQL database whose host, port, user, password and name come
 * from the main form's ausgabe_data_* fields. On Load the product list fills with up to 1000
 * products, newest id first. Selecting a product queries its steps using the id kept in the item's
 * Tag. Each query opens its own connection through verbinde and disposes it afterwards, and any
 * exception appears as a message box while the window stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Npgsql;

namespace Pruefsystem.Dialoge
{
    /// <summary>
    /// Zeigt die Ergebnisse der lokalen Datenbank (ausgabe.shsw, Zeile Datenbank): die Produkte,
    /// neueste zuerst, und die Prüfschritte des gewählten Produkts.
    /// </summary>
    public class frm_database : Form
    {
        /// <summary>
        /// Owner form. Only its connection settings are read, and they are read anew on each call
        /// of verbinde.
        /// </summary>
        private readonly frm_pruefsystem frm;
        private ListView lst_produkte;
        private ListView lst_schritte;

        public frm_database(frm_pruefsystem frm)
        {
            this.frm = frm;
            lst_produkte = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, Dock = DockStyle.Top, Height = 260 };
            // Modul and Start get 140 pixels, the other columns 100.
            foreach (string spalte in new[] { "Nr", "Serial", "Auftrag", "Artikel", "Modul", "Ergebnis", "Start" })
                lst_produkte.Columns.Add(spalte, spalte == "Modul" || spalte == "Start" ? 140 : 100);
            lst_schritte = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
            foreach (string spalte in new[] { "Prüfung", "Min", "Max", "Ist" })
                lst_schritte.Columns.Add(spalte, spalte == "Prüfung" ? 400 : 110);
            lst_produkte.SelectedIndexChanged += lst_produkte_SelectedIndexChanged;
            Controls.Add(lst_schritte);
            // lst_schritte is added first with Dock Fill and lst_produkte after it with Dock Top.
            // WinForms docks the last-added control first, so the products take the top 260 pixels
            // and the steps fill the rest.
            Controls.Add(lst_produkte);
            Text = "Datenbank";
            ClientSize = new Size(860, 560);
            StartPosition = FormStartPosition.CenterParent;
            Load += frm_database_Load;
        }

        private NpgsqlConnection verbinde()
        {
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder();
            // The address is "host" or "host:port"; for example "server:5433" gives Host server
            // and Port 5433, and a plain host keeps the default port. A non-numeric port throws in
            // Convert.ToInt32, and the callers' catch shows that as a database error.
            string[] host_port = frm.ausgabe_data_adress.Split(':');
            csb.Host = host_port[0];
            if (host_port.Length > 1) csb.Port = Convert.ToInt32(host_port[1]);
            csb.Username = frm.ausgabe_data_user;
            csb.Password = frm.ausgabe_data_pass;
            csb.Database = frm.ausgabe_data_name;
            NpgsqlConnection con = new NpgsqlConnection(csb.ConnectionString);
            // The connection is returned already open; callers own it and dispose it with using.
            con.Open();
            return con;
        }

        private void frm_database_Load(object sender, EventArgs e)
        {
            try
            {
                using (NpgsqlConnection con = verbinde())
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT id, serial, auftrag, artikel, modulname, ok, start FROM pruefsystem.produkt ORDER BY id DESC LIMIT 1000", con))
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        ListViewItem item = new ListViewItem(r.GetInt32(0).ToString());
                        // Columns 1 to 4 (serial, auftrag, artikel, modulname) are read as
                        // strings, and NULL becomes an empty cell.
                        for (int i = 1; i <= 4; i++) item.SubItems.Add(r.IsDBNull(i) ? "" : r.GetString(i));
                        // ok is read without a NULL check. True shows i.O. on yellow-green, false
                        // shows n.i.O. on red.
                        item.SubItems.Add(r.GetBoolean(5) ? "i.O." : "n.i.O.");
                        item.SubItems.Add(r.IsDBNull(6) ? "" : r.GetDateTime(6).ToString());
                        item.BackColor = r.GetBoolean(5) ? Color.YellowGreen : Color.Red;
                        // The id is kept in Tag so the selection handler can look up this
                        // product's steps.
                        item.Tag = r.GetInt32(0);
                        lst_produkte.Items.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Datenbankfehler: \n" + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void lst_produkte_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The list is cleared before the empty-selection check, so deselecting a product also
            // empties the step list.
            lst_schritte.Items.Clear();
            if (lst_produkte.SelectedItems.Count == 0) return;
            try
            {
                using (NpgsqlConnection con = verbinde())
                using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT name, min, max, ist, ok FROM pruefsystem.ergebnis WHERE produkt_id = @id ORDER BY id", con))
                {
                    // The id is bound as parameter @id and taken back from the Tag set in the Load
                    // handler.
                    cmd.Parameters.AddWithValue("id", (int)lst_produkte.SelectedItems[0].Tag);
                    using (NpgsqlDataReader r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            ListViewItem item = new ListViewItem(r.GetString(0));
                            // min, max and ist are read as strings with NULL shown empty; the row
                            // colour follows ok, as in the product list.
                            for (int i = 1; i <= 3; i++) item.SubItems.Add(r.IsDBNull(i) ? "" : r.GetString(i));
                            item.BackColor = r.GetBoolean(4) ? Color.YellowGreen : Color.Red;
                            lst_schritte.Items.Add(item);
                        }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Datenbankfehler: \n" + ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
