// The SMTP edition's administration site (018, bin/PellaLorSMTPAdmin.dll) edits the user groups' internal Active Directory
// criteria (ActiveDirectoryUsergroupCriteriaEx) in its dialogs.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("PellaLorSMTPAdmin")]
