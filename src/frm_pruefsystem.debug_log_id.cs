namespace Pruefsystem
{
    public partial class frm_pruefsystem
    {
        /// <summary>Kennung eines Debug-Textes (Methode und Text), siehe get_debug_log_id.</summary>
        public class debug_log_id
        {
            public string id;
            public string text;
        }
    }
}
