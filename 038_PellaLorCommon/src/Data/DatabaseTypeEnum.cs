namespace PellaLor.Common.Data
{
    /// <summary>
    /// The database system a data provider stores its data in.
    /// </summary>
    public enum DatabaseTypeEnum
    {
        /// <summary>
        /// A local SQLite database file.
        /// </summary>
        SQLite = 0,

        /// <summary>
        /// A Microsoft SQL Server database.
        /// </summary>
        SQLServer = 1,

        /// <summary>
        /// The SQL Server database of the extended SMTP filtering (honeypot) data, as its SQL Server provider names it.
        /// </summary>
        ESMTPServer = SQLServer,

        /// <summary>
        /// The SQL Server database of the Mail Gateway's domains and users, as its SQL Server provider names it.
        /// </summary>
        Mail = SQLServer,

        /// <summary>
        /// The SQL Server database of the Mail Gateway's cluster data, as its distributed server provider names it.
        /// </summary>
        MSSqlServer = SQLServer,

        /// <summary>
        /// The Microsoft SQL Server (2005 and later) database of an installation, as the enterprise configuration names it.
        /// </summary>
        MicrosoftSQLServer2005 = SQLServer,

        /// <summary>
        /// The name the Mail Gateway's upgrade (RunOnce 10) gives the database type it sets for the installations of
        /// the previous version, which had no such setting: their data is the SQLite data that the gateway's install
        /// processor upgrades with the SQLite providers (<see cref="SQLite"/>).
        /// </summary>
        MsqlServer = SQLite,

        /// <summary>
        /// A Microsoft SQL Server (2005 and later) database attached from a single file of the installation.
        /// </summary>
        MicrosoftSQLServer2005_SingleFile = 2,

        /// <summary>
        /// A Microsoft SQL Server Compact database file, which, like SQLite, needs no configuration (as the database
        /// conversion names it).
        /// </summary>
        SQLServerCompact = 3,

        /// <summary>
        /// A further SQL Server database, configured like SQL Server (as the database conversion names it).
        /// </summary>
        WhatIf = 4,
        // the names the Exchange edition gives SQL Server (of its full edition)
        MsSql = SQLServer,
        FullEdition = SQLServer
    }
}
