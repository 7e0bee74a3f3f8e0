/*
 * COM object that clients create to get scanner handles, scan byte buffers and read or update
 * virus definitions; those calls go straight to an antivirus core obtained from AntivirusCore for
 * this object. The core calls back through this object for logging and for the definition date,
 * and the object turns those callbacks into events that a COM client must subscribe to for them to
 * have any effect. Scanner handles cross the COM boundary as 64-bit integers and are rebuilt as
 * IntPtr on each call. Disposing the object disposes its core.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using PellaLor.Common.Diagnostics;
using PellaLor.Common.Interop.Win32.COMServer;
using PellaLor.Common.Platform;

namespace PellaLor.Common.Core.Antivirus.COM
{
    [GuidAttribute("12E27B42-17C9-43B9-B143-1AD721DE8CC7")]
    [ClassInterfaceAttribute(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IAntivirusCOMEvents))]
    [ComVisible(true)]
    public sealed class AntivirusCOMServerObject 
        : COMReferenceCountedObject<AntivirusCOMServerClassFactory>, IAntivirusCOM, IAntivirusCoreLogger
        , IAntivirusCoreDefinitionDateHandler 
    {
        private AntivirusCOMCore _instance;
        
        public AntivirusCOMServerObject()
        {
            // Because of the as cast, _instance is null whenever the core obtained is not an
            // AntivirusCOMCore.
            _instance = AntivirusCore.GetAntivirusCoreInstance<AntivirusCOMCoreFactory, AntivirusCOMServerObject>(this) 
                as AntivirusCOMCore;
        }

        #region IAntivirusCOM Members
        
        #region events

        public event SetAntivirusDefinitionDateEventHandler HandleSetAntivirusDefinitionDate;
        public event GetAntivirusDefinitionDateEventHandler HandleGetAntivirusDefinitionDate;

        [ComVisible(false)]
        public delegate void SetAntivirusDefinitionDateEventHandler(DateTime definitionDate);
        [ComVisible(false)]
        public delegate DateTime GetAntivirusDefinitionDateEventHandler();
        
        #endregion
        
        [ComVisible(false)]
        public System.Type InterfaceType
        {
            get 
            { 
                return typeof(IAntivirusCOM); 
            }
        }

        /// <summary>
        /// The process-wide server instance is cast to AntivirusCOMServer, which throws
        /// InvalidCastException if it is another type. The ID of this process is returned so the
        /// client learns which process hosts the server.
        /// </summary>
        public void SetParentProcessID(int processID, out int comServerProcessID)
        {
            ((AntivirusCOMServer)ExeCOMServer<AntivirusCOMServerClassFactory>.Instance).SetParentProcessID(processID);
            comServerProcessID = EnvironmentEx.ProcessID;
        }

        public bool GetScanHandle(bool detectSpyware, bool detectViruses, byte scanType, byte heuristicLevel
            , out long scannerHandle)
        {
            IntPtr handle;
            
            // The bytes are cast straight to the core's enum types with no range check, so a value
            // that matches no member passes through unchanged.
            bool retVal = _instance.GetScanHandle(detectSpyware, detectViruses, (AntivirusCore.AVE_Scan_type_t)scanType, 
                (AntivirusCore.AVE_Heu_level_t)heuristicLevel, out handle);
            
            // ToInt64 widens the handle to the long used in the COM signature on both 32- and
            // 64-bit processes; ReleaseHandle and Scan turn it back into an IntPtr.
            scannerHandle = handle.ToInt64();;
            return retVal;
        }

        public bool ReleaseHandle(long scannerHandle)
        {
            return _instance.ReleaseHandle(new IntPtr(scannerHandle));
        }

        /// <summary>
        /// SizeParamIndex = 1 tells the marshaller that length, the second parameter, gives the
        /// element count of buffer; infectionInfo is returned as a wide string.
        /// </summary>
        public bool Scan([In(), MarshalAs(UnmanagedType.LPArray, SizeParamIndex  = 1)] byte[] buffer, 
            [In()] uint length, [In] long scannerHandle, [MarshalAs(UnmanagedType.LPWStr)] out string infectionInfo)
        {
            return _instance.Scan(buffer, length, new IntPtr(scannerHandle), out infectionInfo);
        }

        public bool GetEngineInformation(out string engineVersion, out string definitionVersion, out DateTime definitionDate)
        {
            return _instance.GetEngineInformation(out engineVersion, out definitionVersion, out definitionDate);
        }
        
        public bool UpdateDefinitions(bool automaticUpdate)
        {
            return _instance.UpdateDefinitions(automaticUpdate);   
        }

        public bool UpdateDefinitionsGetEngineInformation(bool automaticUpdate, out string engineVersion, out string definitionVersion, out DateTime definitionDate)
        {
            return _instance.UpdateDefinitionsGetEngineInformation(automaticUpdate, out engineVersion, out definitionVersion, out definitionDate);   
        }
        
        #endregion

        #region Destructor
        
        [ComVisible(false)]
        protected override void Dispose(bool disposing)
        {
            // The core is released only on an explicit dispose, not from a finaliser, where other
            // managed objects may already be finalised.
            if (disposing == true)
            {
                if (_instance != null)
                {
                    _instance.Dispose();
                    // Nulling the field makes a second Dispose skip the core.
                    _instance = null;
                }
            }
            
            base.Dispose (disposing);
        }
        
        #endregion
        
        #region COM Registry Hooks
        
        [ComRegisterFunction()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Register(System.Type t)
        {
            try
            {
                // Hands the helper the path of QuameZa.exe, located in the same directory as this
                // assembly.
                COMServerHelper.RegasmRegisterLocalServer(t, Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "QuameZa.exe"));
            }
            catch (Exception ex)
            {
                // The message is printed to the console of the registering tool, and the exception
                // is rethrown so that registration fails.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        [ComUnregisterFunction()]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Unregister(System.Type t)
        {
            try
            {
                COMServerHelper.RegasmUnregisterLocalServer(t);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
        
        #endregion

        #region IAntivirusCoreLogger Members

        /// <summary>
        /// new hides any inherited LogException. The core's exception reports reach the client only
        /// through a LogException_1 subscriber and are otherwise dropped. The level is sent as its
        /// uint value.
        /// </summary>
        [ComVisible(false)]
        public new void LogException(Exception ex, ExceptionLevelEnum exceptionLevel)
        {
            if (LogException_1 != null)
            {
                LogException_1(ex, (uint) exceptionLevel);
            }
        }
        
        [ComVisible(false)]
        public new void LogException(string message, ExceptionLevelEnum exceptionLevel)
        {
            // Same as the overload above, but for text-only messages through LogException_2.
            if (LogException_2 != null)
            {
                LogException_2(message, (uint) exceptionLevel);
            }
        }

		[ComVisible(false)]
		public delegate void LogException_1_EventHandler(Exception ex, uint exceptionLevel);

		[ComVisible(false)]
		public delegate void LogException_2_EventHandler(string message, uint exceptionLevel);
        
        [ComVisible(false)]
        public new void LogActivity(ActivityTypeEnum activityType, ActivityStatusEnum activityStatus, string message)
        {
        }

    	/// <summary>
    	/// COM clients get these events through the source interface named in ComSourceInterfaces,
    	/// which matches events to its methods by name.
    	/// </summary>
    	public event LogException_1_EventHandler LogException_1;

    	public event LogException_2_EventHandler LogException_2;

        #endregion
        
        #region IAntivirusCoreDefinitionDateHandler Members

        [ComVisible(false)]
        public void SetAntivirusDefinitionDate(DateTime definitionDate)
        {
            // With no subscriber the date is not stored anywhere and is lost.
            if (HandleSetAntivirusDefinitionDate != null)
            {
                HandleSetAntivirusDefinitionDate(definitionDate);
            }
        }
        
        [ComVisible(false)]
        public DateTime GetAntivirusDefinitionDate()
        {
            if (HandleGetAntivirusDefinitionDate != null)
            {
                return HandleGetAntivirusDefinitionDate();
            }
            
            // DateTime.MinValue is returned when no client handles the request. With several
            // subscribers, the multicast call returns the value from the last one.
            return DateTime.MinValue;
        }
        
        #endregion
    }
}
