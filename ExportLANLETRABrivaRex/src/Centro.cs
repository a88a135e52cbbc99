/*
 * Carries one centre's id, description and its LANLETRA and Radar codes, as returned by the
 * database layer's GetCentri.
 */
namespace ExportLANLETRABrivaRex
{
    public class Centro
    {
        private int _IdCentro;
        public int IdCentro
        {
            get { return this._IdCentro; }
            set { this._IdCentro = value; }
        }
        /// <summary>
        /// Id as text, rebuilt from the stored int on each read.
        /// </summary>
        public string IdCentroStr
        {
            get { return this._IdCentro.ToString(); }
        }
        public string Descrizione { get; set; }
        public string CodiceLANLETRA { get; set; }
        public string CodiceRadar { get; set; }
    }
}
