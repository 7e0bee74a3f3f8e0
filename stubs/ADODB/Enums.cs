// Stands in for the enumerations of ADO (ADODB) that the Exchange edition (058) passes to its objects, with ADO's values.
namespace ADODB
{
	public enum ConnectModeEnum { adModeUnknown = 0, adModeRead = 1, adModeWrite = 2, adModeReadWrite = 3 }

	public enum ConnectOptionEnum { adConnectUnspecified = -1, adAsyncConnect = 16 }

	public enum CursorTypeEnum { adOpenUnspecified = -1, adOpenForwardOnly = 0, adOpenKeyset = 1, adOpenDynamic = 2, adOpenStatic = 3 }

	public enum LockTypeEnum { adLockUnspecified = -1, adLockReadOnly = 1, adLockPessimistic = 2, adLockOptimistic = 3 }

	public enum RecordCreateOptionsEnum { adFailIfNotExists = -1, adCreateNonCollection = 0, adCreateCollection = 0x2000, adOpenIfExists = 0x2000000, adCreateOverwrite = 0x4000000 }

	public enum RecordOpenOptionsEnum { adOpenRecordUnspecified = -1, adDelayFetchStream = 1, adOpenSource = 0x800000 }

	public enum StreamOpenOptionsEnum { adOpenStreamUnspecified = -1, adOpenStreamFromRecord = 4 }

	public enum StreamTypeEnum { adTypeBinary = 1, adTypeText = 2 }

	public enum StreamWriteEnum { adWriteChar = 0, adWriteLine = 1 }

	public enum SaveOptionsEnum { adSaveCreateNotExist = 1, adSaveCreateOverWrite = 2 }

	public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1, adStateConnecting = 2, adStateExecuting = 4, adStateFetching = 8 }

	public enum MoveRecordOptionsEnum { adMoveUnspecified = -1, adMoveOverWrite = 1 }

	public enum AffectEnum { adAffectCurrent = 1, adAffectGroup = 2, adAffectAll = 3 }

	public enum FieldAttributeEnum { adFldUnspecified = -1, adFldUpdatable = 4, adFldMayBeNull = 0x40 }

	public enum DataTypeEnum { adEmpty = 0, adInteger = 3, adBSTR = 8, adBoolean = 11, adVariant = 12 }

	public enum CommandTypeEnum { adCmdUnspecified = -1, adCmdText = 1, adCmdTable = 2, adCmdStoredProc = 4, adCmdUnknown = 8 }
}
