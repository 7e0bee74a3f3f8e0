namespace PellaLor.SMTP.Data
{
    /// <summary>
    /// The SMTP edition's data manager (SMTPDataManager) as its tools hold it: the configuration data provider,
    /// disposed when they are done with it.
    /// </summary>
    public interface IDataManager : PellaLor.Common.Data.IDataProvider
    {
    }
}
