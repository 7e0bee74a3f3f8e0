/*
 * Creates a named system-wide mutex through the common Mutex wrapper, granting read permissions to
 * the console-logon well-known account when that name can be resolved. If creating the mutex made
 * this process its owner, ownership is released at once, and the handle is kept until the object
 * is disposed or finalized.
 */
using System;


namespace PellaLor.Enterprise.Platform
{
   /// <summary>
   /// Represents the PellaLor system wide mutex (based on the MUTEX MSDN APIs)
   /// </summary>
   public sealed class EngineIPCMutex : IDisposable
   {
      /// <summary>
      /// Keeps the named mutex handle open for this object's lifetime; it is set to null once
      /// disposed.
      /// </summary>
      private PellaLor.Common.Threading.Mutex _mutex;

      /// <summary>
      /// Being private, it stops instances being made without a name.
      /// </summary>
      private EngineIPCMutex ()
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="EngineIPCMutex"/> class.
      /// </summary>
      /// <param name="name">The name.</param>
      public EngineIPCMutex ( String name )
      {	
         System.Security.AccessControl.MutexSecurity mutexSecurity = new System.Security.AccessControl.MutexSecurity();
         System.Security.AccessControl.MutexAccessRule mutexAccessRule = null;

         string wellKnownGroupName = null;
         string wellKnownUserName = null;

         // When the account name cannot be resolved, a warning is logged, and the mutex is still
         // created with a security object that has no added rule.
         if ( PellaLor.Common.Platform.EnvironmentEx.GetWellKnownUserName( PellaLor.Common.Interop.Win32.Win32Kernel.WELL_KNOWN_SID_TYPE.ConsoleLogon, out wellKnownGroupName, out wellKnownUserName ))
         {
            mutexAccessRule = new System.Security.AccessControl.MutexAccessRule( wellKnownGroupName + "\\" + wellKnownUserName, System.Security.AccessControl.MutexRights.ReadPermissions, System.Security.AccessControl.AccessControlType.Allow );
            mutexSecurity.AddAccessRule( mutexAccessRule );
         }
         else
         {
            if ( PellaLor.Common.Diagnostics.ActivityLog.Enabled )
               PellaLor.Common.Diagnostics.ActivityLog.LogActivityEvent( PellaLor.Common.Diagnostics.ActivityTypeEnum.Startup, PellaLor.Common.Diagnostics.ActivityStatusEnum.Warning, "Failed to set Mutex Access rule on \"" + name + "\"" );
            if ( PellaLor.Common.Diagnostics.ExceptionLog.Enabled )
               PellaLor.Common.Diagnostics.ExceptionLog.Publish( "Failed to set Mutex Access rule on \"" + name + "\"", PellaLor.Common.Diagnostics.ExceptionLevelEnum.Warning, false );
         }

         _mutex = new PellaLor.Common.Threading.Mutex( name, mutexSecurity );
         
         // Releasing ownership right away leaves the named mutex existing but unowned, so another
         // holder can acquire it.
         if ( _mutex.IsOwner )
         {
            // Unlock the IPC Mutex:
            _mutex.ReleaseMutex();
         }
      }

      ~EngineIPCMutex ()
      {
         Dispose( false );
      }
      #region Implementation of IDisposable

      public void Dispose ()
      {
         Dispose( true );

         GC.SuppressFinalize( this );
      }

      #endregion

      /// <summary>
      /// The finalizer and Dispose take the same path, and calls after the first do nothing because
      /// the field is set to null.
      /// </summary>
      private void Dispose ( bool disposing )
      {
         if ( _mutex != null )
         {
            _mutex.Dispose();
            _mutex = null;
         }
      }
   }
}
