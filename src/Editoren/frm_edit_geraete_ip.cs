namespace Pruefsystem.Editoren
{
    /// <summary>
    /// Geräteadressen bearbeiten: die sechs Zeilen von geräte_adresse.shsw (Netzteil, Matrix, Cube,
    /// EyeVision, Multimeter und Kalibrator mit ",Port,Adresse"). Eine Adresse, die check_ip_adres
    /// ablehnt, wird nicht gespeichert.
    /// </summary>
    public class frm_edit_geraete_ip : frm_edit_tabelle
    {
        const string datei = "geräte_adresse.shsw";

        public frm_edit_geraete_ip(frm_pruefsystem frm) : base(frm, "Geräteadressen bearbeiten", 1, "Gerät", "Adresse")
        {
            string[] zeilen = lese(datei);
            for (int i = 0; i <= 5; i++)
                zeile(i < frm.device.Items.Count ? frm.device.Items[i].ToString() : "Gerät " + (i + 1), i < zeilen.Length ? zeilen[i] : "");
        }

        protected override bool speichern()
        {
            string[] zeilen = new string[6];
            for (int i = 0; i <= 5; i++)
            {
                zeilen[i] = wert(i, 1);
                if (!frm.check_ip_adres(zeilen[i]))
                {
                    fehler("Ungültige IP-Adresse für " + wert(i, 0) + ": \"" + zeilen[i] + "\"");
                    return false;
                }
            }
            schreibe(datei, zeilen);
            return true;
        }
    }
}
