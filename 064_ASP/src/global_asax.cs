namespace ASP {
    
    
    /// <summary>
    /// The application class of ~/Global.asax, on the SMTP edition site's Global: the class that the site's page classes take
    /// their ApplicationInstance as.
    /// </summary>
    public class global_asax : global::PellaLor.SMTP.Administration.Global {
    }
}
