/*
 * Holds integer counters for one centre, grouped per measure into plain, Null and Obsoleto fields,
 * together with the last enrolment time; the manager saves, reads and deletes it through its
 * ProtocolloRadarCount methods.
 */
using System;

namespace ExportLANLETRABrivaRex
{
    public class Contatore
    {
        public int idCentro { get; set; }
        public int eta { get; set; }
        public int diabete { get; set; }
        public int diabeteNull { get; set; }
        public int hba1cNull { get; set; }
        public int hba1cObsoleto { get; set; }
        public int hba1c { get; set; }
        public int bmiNull { get; set; }
        public int bmiObsoleto { get; set; }
        public int bmi { get; set; }
        public int sistolicaNull { get; set; }
        public int sistolicaObsoleto { get; set; }
        public int sistolica { get; set; }
        public int egfrNull { get; set; }
        public int egfrObsoleto { get; set; }
        public int egfr { get; set; }
        public int classificazioniCuore { get; set; }
        public int scoreQ { get; set; }
        public DateTime dataUltimoArruolamento { get; set; }

        /// <summary>
        /// Starts every counter at 0. idCentro keeps its default 0 and dataUltimoArruolamento keeps
        /// DateTime.MinValue until the caller sets them.
        /// </summary>
        public Contatore()
        {
            eta = 0;
            diabete = 0;
            diabeteNull = 0;
            hba1cNull = 0;
            hba1cObsoleto = 0;
            hba1c = 0;
            bmiNull = 0;
            bmiObsoleto = 0;
            bmi = 0;
            sistolicaNull = 0;
            sistolicaObsoleto = 0;
            sistolica = 0;
            egfrNull = 0;
            egfrObsoleto = 0;
            egfr = 0;
            classificazioniCuore = 0;
            scoreQ = 0;
        }
    }
}
