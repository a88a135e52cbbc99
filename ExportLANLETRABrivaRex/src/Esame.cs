/*
 * Holds one exam result: its value id, measured number and date.
 */
using System;

namespace ExportLANLETRABrivaRex
{
    public class Esame
    {
        public int IdValore { get; set; }
        public double Valore { get; set; }
        public DateTime DataEsame { get; set; }
    }
}
