/*
 * Writes one test run to a MySQL database in a fixed order. set_data stores the run's header
 * values, and set_TestProtocol inserts the protocol and keeps its id. Each set_TestcaseResult adds
 * a case under that protocol, set_Constant picks the unit id, and set_TeststepResult adds steps
 * under the current case and unit. set_Produkt then inserts or updates the product row for the
 * serial. Every write returns false instead of throwing and logs the error as a text line.
 */
using System;
using System.IO;
using MySql.Data.MySqlClient;

namespace Pruefsystem.Global
{
    /// <summary>
    /// Produktionsdatenbank (MySQL-Protokoll, Schema in valdalio_db.sql): ein Prüfprotokoll je
    /// Prüfling mit seinen Testfällen und Prüfschritten, dazu die Produktzeile. Fehler beim
    /// Schreiben landen als Textzeile in file_path (falls der Ordner existiert).
    /// </summary>
    public class valdalio_db
    {
        private readonly string verbindung;
        private readonly string station_nr;
        private readonly string file_path;
        private readonly int provider;
        private MySqlConnection con;

        /// <summary>
        /// Header values from set_data. set_TestProtocol writes all of them and set_Produkt writes
        /// serial and pruef_ok; serial also goes into each logged error line.
        /// </summary>
        private string auftrag, serial, mac, info;
        private int dauer, art;
        private DateTime start;
        private bool pruef_ok;
        /// <summary>
        /// The ids of the last inserted protocol, case and unit. Each following insert refers to
        /// the current one, so the calls must run in the order protocol, case, unit, step.
        /// </summary>
        private long protokoll_id, testfall_id, konstante_id;

        public valdalio_db(string uid, string pwd, string database, string server, string station_nr, string file_path, int provider)
        {
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
            string[] host_port = server.Split(':');
            csb.Server = host_port[0];
            if (host_port.Length > 1) csb.Port = Convert.ToUInt32(host_port[1]);
            csb.UserID = uid;
            csb.Password = pwd;
            csb.Database = database;
            // Connects without TLS and stops trying to connect after five seconds.
            csb.SslMode = MySqlSslMode.Disabled;
            csb.ConnectionTimeout = 5;
            verbindung = csb.ConnectionString;
            this.station_nr = station_nr;
            this.file_path = file_path;
            this.provider = provider;
        }

        public bool Database_verbinde()
        {
            try
            {
                // A connection whose state is Open is reused; any other state gets a new
                // connection.
                if (con != null && con.State == System.Data.ConnectionState.Open) return true;
                con = new MySqlConnection(verbindung);
                con.Open();
                return true;
            }
            catch (Exception ex)
            {
                fehler_datei("Verbindung: " + ex.Message);
                return false;
            }
        }

        public bool check_Database_link()
        {
            // Ping asks the server to answer on the open connection; any exception counts as no
            // link.
            try { return Database_verbinde() && con.Ping(); }
            catch (Exception) { return false; }
        }

        public void Database_schließen()
        {
            if (con != null) con.Close();
        }

        public void set_data(string auftrag, string serial, string mac, string info, int dauer, DateTime start, int art, bool pruef_ok)
        {
            this.auftrag = auftrag;
            this.serial = serial;
            this.mac = mac;
            this.info = info;
            this.dauer = dauer;
            this.start = start;
            this.art = art;
            this.pruef_ok = pruef_ok;
        }

        private long ausfuehren(string sql, params object[] werte)
        {
            using (MySqlCommand cmd = new MySqlCommand(sql, con))
            {
                for (int i = 0; i < werte.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, werte[i]);
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }

        /// <summary>
        /// Wraps each write so that a database error becomes a false result plus a log line naming
        /// the step, instead of an exception.
        /// </summary>
        private bool schreibe(Func<bool> aktion, string was)
        {
            try { return aktion(); }
            catch (Exception ex)
            {
                fehler_datei(was + ": " + ex.Message);
                return false;
            }
        }

        public bool set_TestProtocol()
        {
            return schreibe(() =>
            {
                protokoll_id = ausfuehren("INSERT INTO test_protocol (station_nr, provider, auftrag, serial, mac, info, dauer, start, art, ok) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    station_nr, provider, auftrag, serial, mac, info, dauer, start, art, pruef_ok);
                return true;
            }, "TestProtocol");
        }

        /// <summary>
        /// This overload records the case as passed.
        /// </summary>
        public bool set_TestcaseResult(string name, int nr)
        {
            return set_TestcaseResult(name, nr, true);
        }

        public bool set_TestcaseResult(string name, int nr, bool ok)
        {
            return schreibe(() =>
            {
                testfall_id = ausfuehren("INSERT INTO test_case (protocol_id, nr, name, ok) VALUES (@p0, @p1, @p2, @p3)", protokoll_id, nr, name, ok);
                return true;
            }, "TestcaseResult");
        }

        /// <summary>Die Einheit der folgenden Prüfschritte; jede Einheit steht einmal in constant.</summary>
        public bool set_Constant(string einheit)
        {
            return schreibe(() =>
            {
                // INSERT IGNORE leaves an existing unit row untouched, so the id is read with a
                // separate SELECT rather than taken from LastInsertedId.
                ausfuehren("INSERT IGNORE INTO constant (name) VALUES (@p0)", einheit);
                using (MySqlCommand cmd = new MySqlCommand("SELECT id FROM constant WHERE name = @p0", con))
                {
                    cmd.Parameters.AddWithValue("@p0", einheit);
                    konstante_id = Convert.ToInt64(cmd.ExecuteScalar());
                }
                return true;
            }, "Constant");
        }

        public bool set_TeststepResult(string name, string einheit, string ist, string min, string max, int nr)
        {
            return schreibe(() =>
            {
                ausfuehren("INSERT INTO test_step (case_id, nr, name, constant_id, ist, min, max) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", testfall_id, nr, name, konstante_id, ist, min, max);
                return true;
            }, "TeststepResult");
        }

        public bool set_Produkt()
        {
            return schreibe(() =>
            {
                // If serial is a unique key, a retest updates the existing row to point at the
                // newest protocol, station and result instead of adding a second row.
                ausfuehren("INSERT INTO produkt (serial, protocol_id, station_nr, ok) VALUES (@p0, @p1, @p2, @p3) ON DUPLICATE KEY UPDATE protocol_id = VALUES(protocol_id), station_nr = VALUES(station_nr), ok = VALUES(ok)", serial, protokoll_id, station_nr, pruef_ok);
                return true;
            }, "Produkt");
        }

        /// <summary>Die zuletzt von einer Station zu einer Seriennummer gespeicherte MAC, sonst "none".</summary>
        public string GetMac_Adress(string serial, string station)
        {
            try
            {
                Database_verbinde();
                // Rows with an empty MAC or "0" are skipped and the highest id wins, so this
                // returns the most recent real MAC for that serial at that station.
                using (MySqlCommand cmd = new MySqlCommand("SELECT mac FROM test_protocol WHERE serial = @p0 AND station_nr = @p1 AND mac <> '' AND mac <> '0' ORDER BY id DESC LIMIT 1", con))
                {
                    cmd.Parameters.AddWithValue("@p0", serial);
                    cmd.Parameters.AddWithValue("@p1", station);
                    object mac_db = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when no row matches, and that becomes "none".
                    return mac_db == null ? "none" : mac_db.ToString();
                }
            }
            catch (Exception ex)
            {
                fehler_datei("GetMac_Adress: " + ex.Message);
                return "none";
            }
        }

        private void fehler_datei(string text)
        {
            try
            {
                // Nothing is logged when the folder is missing, and an IOException while appending
                // is swallowed.
                if (Directory.Exists(file_path))
                    File.AppendAllText(Path.Combine(file_path, "valdalio_db_fehler.txt"), DateTime.Now + ";" + serial + ";" + text + Environment.NewLine);
            }
            catch (IOException) { }
        }
    }
}
