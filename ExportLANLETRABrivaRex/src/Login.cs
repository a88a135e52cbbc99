/*
 * Plain data holder for a login record, with user, centre and password details plus the
 * Disabilitato and Amministratore flags. Three string properties keep private backing fields and
 * turn null or empty into an empty string on read, so callers never get null from them. The
 * constructor puts every field into an explicit not-set state.
 */
using System;

namespace ExportLANLETRABrivaRex
{
    class Login
    {
        private string password;
        private string nomeUtente;
        private string descrizioneCentro;

        /// <summary>
        /// Null means no login id has been assigned yet, which is how the constructor leaves it.
        /// </summary>
        internal int? IdLogin { get; set; }
        internal int IdCentro { get; set; }
        internal string NomeCentro { get; set; }
        internal string CodiceRadar { get; set; }
        internal string NomeUtente
        {
            get
            {
                if (!string.IsNullOrEmpty(this.nomeUtente))
                    return this.nomeUtente;
                else
                    return "";
            }

            set
            {
                this.nomeUtente = value;
            }
        }


        internal bool Disabilitato { get; set; }
        /// <summary>
        /// DateTime.MinValue stands for no password date, because the type cannot hold null.
        /// </summary>
        internal DateTime DataPassword { get; set; }
        internal string Password
        {
            get
            {
                if (!string.IsNullOrEmpty(this.password))
                    return this.password;
                else
                    return "";
            }

            set
            {
                this.password = value;
            }
        }

        internal string EsitoLogin { get; set; }
        internal string DescrizioneCentro
        {
            get
            {
                if (!string.IsNullOrEmpty(this.descrizioneCentro))
                    return this.descrizioneCentro;
                else
                    return "";
            }

            set
            {
                this.descrizioneCentro = value;
            }
        }


        internal bool Amministratore { get; set; }

        /// <summary>
        /// The backing fields are set to null here, but the getters above still return empty
        /// strings.
        /// </summary>
        internal Login()
        {
            IdLogin = null;
            this.nomeUtente = null;
            DataPassword = DateTime.MinValue;
            this.password = null;
            Disabilitato = false;
            EsitoLogin = null;
            this.descrizioneCentro = null;
            Amministratore = false;
        }
    }
}
