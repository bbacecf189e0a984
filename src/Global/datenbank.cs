/*
 * Stores test results in PostgreSQL through Npgsql. The constructor only builds the connection
 * string. create_schemata uses a short-lived connection of its own, while connect_to_DB opens the
 * long-lived connection that the table and insert methods share. add_product remembers the
 * generated row id, and each later add_ergebnis uses it as the foreign key, so results must follow
 * their product. disconnect_to_DB closes the shared connection.
 */
using System;
using Npgsql;

namespace Pruefsystem.Global
{
    /// <summary>
    /// Lokale Ergebnisdatenbank (PostgreSQL): je geprüftem Produkt eine Zeile in
    /// pruefsystem.produkt, je Prüfschritt eine Zeile in pruefsystem.ergebnis.
    /// </summary>
    public class datenbank
    {
        /// <summary>
        /// Built once in the constructor and used by both the shared connection and the temporary
        /// connection.
        /// </summary>
        private readonly string verbindung;
        private NpgsqlConnection con;
        /// <summary>
        /// The id returned by the last add_product call; it stays 0 until the first product has
        /// been inserted.
        /// </summary>
        private int produkt_id;

        public datenbank(string adress, string user, string pass, string name, string config_dir)
        {
            NpgsqlConnectionStringBuilder csb = new NpgsqlConnectionStringBuilder();
            // The port after a colon is optional. "localhost:5433" sets port 5433, while
            // "localhost" keeps the builder's default port. A port that is not numeric makes
            // Convert.ToInt32 throw.
            string[] host_port = adress.Split(':');
            csb.Host = host_port[0];
            if (host_port.Length > 1) csb.Port = Convert.ToInt32(host_port[1]);
            csb.Username = user;
            csb.Password = pass;
            csb.Database = name;
            verbindung = csb.ConnectionString;
        }

        /// <summary>
        /// Runs on the shared connection, so connect_to_DB must have been called first.
        /// </summary>
        private void ausfuehren(string sql)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand(sql, con))
                cmd.ExecuteNonQuery();
        }

        public void create_schemata()
        {
            // Uses its own connection, so the schema can be created before connect_to_DB; the
            // table methods need the schema to exist.
            using (NpgsqlConnection c = new NpgsqlConnection(verbindung))
            {
                c.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand("CREATE SCHEMA IF NOT EXISTS pruefsystem", c))
                    cmd.ExecuteNonQuery();
            }
        }

        public void connect_to_DB()
        {
            con = new NpgsqlConnection(verbindung);
            con.Open();
        }

        public void create_produkttable()
        {
            // IF NOT EXISTS lets this run on every start without error once the table exists. The
            // server fills gespeichert with the insert time.
            ausfuehren("CREATE TABLE IF NOT EXISTS pruefsystem.produkt (id SERIAL PRIMARY KEY, ok BOOLEAN NOT NULL, serial TEXT, auftrag TEXT, artikel TEXT, modulname TEXT, anzahl_pruefungen INTEGER, dauer INTEGER, ok_nio TEXT, version TEXT, zusatz_1 TEXT, zusatz_2 TEXT, start TIMESTAMP, gespeichert TIMESTAMP DEFAULT now())");
        }

        public void create_ergebnis_table()
        {
            ausfuehren("CREATE TABLE IF NOT EXISTS pruefsystem.ergebnis (id SERIAL PRIMARY KEY, produkt_id INTEGER REFERENCES pruefsystem.produkt(id), ok BOOLEAN NOT NULL, name TEXT, min TEXT, max TEXT, ist TEXT)");
        }

        public void add_product(bool ok, string serial, string auftrag, string artikel, string modulname, int anzahl, int dauer, string ok_nio, string version, string zusatz_1, string zusatz_2, DateTime start)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand("INSERT INTO pruefsystem.produkt (ok, serial, auftrag, artikel, modulname, anzahl_pruefungen, dauer, ok_nio, version, zusatz_1, zusatz_2, start) VALUES (@ok, @serial, @auftrag, @artikel, @modulname, @anzahl, @dauer, @ok_nio, @version, @zusatz_1, @zusatz_2, @start) RETURNING id", con))
            {
                cmd.Parameters.AddWithValue("ok", ok);
                cmd.Parameters.AddWithValue("serial", serial);
                cmd.Parameters.AddWithValue("auftrag", auftrag);
                cmd.Parameters.AddWithValue("artikel", artikel);
                cmd.Parameters.AddWithValue("modulname", modulname);
                cmd.Parameters.AddWithValue("anzahl", anzahl);
                cmd.Parameters.AddWithValue("dauer", dauer);
                cmd.Parameters.AddWithValue("ok_nio", ok_nio);
                cmd.Parameters.AddWithValue("version", version);
                cmd.Parameters.AddWithValue("zusatz_1", zusatz_1);
                cmd.Parameters.AddWithValue("zusatz_2", zusatz_2);
                cmd.Parameters.AddWithValue("start", start);
                // RETURNING id makes ExecuteScalar return the SERIAL value of the new row.
                produkt_id = Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>Ein Prüfschritt des zuletzt mit add_product gespeicherten Produkts.</summary>
        public void add_ergebnis(bool ok, string name, string min, string max, string ist)
        {
            using (NpgsqlCommand cmd = new NpgsqlCommand("INSERT INTO pruefsystem.ergebnis (produkt_id, ok, name, min, max, ist) VALUES (@produkt_id, @ok, @name, @min, @max, @ist)", con))
            {
                cmd.Parameters.AddWithValue("produkt_id", produkt_id);
                cmd.Parameters.AddWithValue("ok", ok);
                cmd.Parameters.AddWithValue("name", name);
                cmd.Parameters.AddWithValue("min", min);
                cmd.Parameters.AddWithValue("max", max);
                cmd.Parameters.AddWithValue("ist", ist);
                cmd.ExecuteNonQuery();
            }
        }

        public void disconnect_to_DB()
        {
            if (con != null) con.Close();
        }
    }
}
