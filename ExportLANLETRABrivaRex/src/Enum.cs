namespace ExportLANLETRABrivaRex.Enum
{
    /// <summary>
    /// Database types read from line 2 of Dbserver.dat (the values Impostazioni.InitDb switches on).
    /// </summary>
    static class TipoDB
    {
        internal const int SQLServer = 0;
        internal const int Oracle = 2;
    }
}
