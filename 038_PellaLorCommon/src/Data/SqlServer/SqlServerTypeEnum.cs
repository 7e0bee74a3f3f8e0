namespace PellaLor.Common.Data.SqlServer
{
    /// <summary>
    /// The kind of SQL Server a data provider works with. The SqlServer* wrappers hand their work
    /// on to System.Data.SqlClient for SqlServer; the providers choose the statements and column
    /// types that differ for MSDE.
    /// </summary>
    public enum SqlServerTypeEnum
    {
        /// <summary>
        /// Microsoft SQL Server.
        /// </summary>
        SqlServer = 0,

        /// <summary>
        /// The Microsoft Data Engine (the desktop edition of SQL Server 2000).
        /// </summary>
        MSDE = 1,

        /// <summary>
        /// The full edition of Microsoft SQL Server, as the full-edition providers name it.
        /// </summary>
        FullEdition = SqlServer,

        /// <summary>
        /// Any edition of Microsoft SQL Server, as the extended SMTP filtering provider names it.
        /// </summary>
        GeneralSQLServer = SqlServer,

        /// <summary>
        /// Microsoft SQL Server, as the extended SMTP filtering provider's stub names it.
        /// </summary>
        MSSQL = SqlServer,

        /// <summary>
        /// The SQL Server of the installation, as the Mail Gateway's SQL Server provider names it.
        /// </summary>
        LocalServer = SqlServer,

        /// <summary>
        /// The full edition of Microsoft SQL Server, as the Mail Gateway's distributed server provider names it.
        /// </summary>
        Full = SqlServer,
        // the name the Exchange edition gives SQL Server 2005 and later
        Sql2005 = SqlServer,
        // the name the Exchange edition's SQL Server provider gives Microsoft SQL Server
        MsSql = SqlServer
    }
}
