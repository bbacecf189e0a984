using Pruefsystem.Editoren.artikel;

namespace Pruefsystem
{
    /// <summary>
    /// Prüfablauf der Single-Wire-Module (Modultypen 12-17). Er unterscheidet sich vom
    /// Standardablauf nur in den Toleranzdateien (_sw), die pruefungen_allg nach dem Modultyp lädt.
    /// </summary>
    class Pruefablauf_SW_in_out : Pruefablauf_std_in_out
    {
        public Pruefablauf_SW_in_out(frm_pruefsystem Hauptfenster, pruefungen_allg prf_allg, str_geraete_schrank gerate, str_artikel artikel_gewaehlt)
            : base(Hauptfenster, prf_allg, gerate, artikel_gewaehlt)
        {
        }
    }
}
