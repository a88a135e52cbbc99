/*
 * Holds one patient's personal data and computes the age in whole years from the birth date.
 */
using System;

namespace ExportLANLETRABrivaRex
{
    public class Paziente
    {
        private DateTime? _Ddn;
        public int IdAna { get; set; }
        public int IdCentro { get; set; }
        public string Cognome { get; set; }
        public string Nome { get; set; }
        public string Sesso { get; set; }
        public string CodFiscale { get; set; }
        public string LuogoNascita { get; set; }
        public string Cellulare { get; set; }
        public DateTime? Ddn
        {
            get { return _Ddn; }
            set { _Ddn = value; }
        }
        /// <summary>
        /// Null when there is no birth date. Otherwise it counts the years between, minus one if
        /// this year's birthday has not yet passed: born in March and checked in February forty
        /// years later gives 39.
        /// </summary>
        public int? Eta
        {
            get
            {
                if (!_Ddn.HasValue)
                    return null;

                DateTime today = DateTime.Now;
                int result = today.Year - this._Ddn.Value.Year;
                if (this._Ddn > today.AddYears(-result))
                    result--;

                return result;
            }
        }
    }
}
