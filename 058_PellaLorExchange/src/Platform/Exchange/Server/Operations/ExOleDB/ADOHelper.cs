/*
 * Reads and writes Exchange store items through ADO and the ExOLEDB provider. It loads a message's
 * raw content into an ASCII string buffer, writes new content or header values back, and closes
 * ADO objects. Objects come from ADOObjectPool.Current, and the Close methods give them back to it
 * when releaseToPool is true; otherwise they release the COM reference. Callers pass the variable
 * by ref, so it is nulled afterwards. Loading streams the record's content directly and, if that
 * throws, copies the message to a temporary file through SaveMessage and reads it back from there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using ADODB;

using PellaLor.Common.Datatypes;
using PellaLor.Common.Net.Mail;
using PellaLor.Common.Net.Mail.Mime;
using PellaLor.Common.IO;
using PellaLor.Common.Interop.C;
using PellaLor.Common.Platform;
using PellaLor.Exchange.Net.Mail;

namespace PellaLor.Exchange.Platform.Exchange.Server.Operations.ExOleDB
{
  internal static class ADOHelper
  {
    /// <summary>
    /// Chunk size, in bytes or characters, that SaveMessage asks for on each Stream.Read or
    /// ReadText call.
    /// </summary>
    private const int BLOCKSIZE  = 64 * 1024;
    /// <summary>
    /// Buffer size handed to the FileStream that SaveMessage writes through.
    /// </summary>
    private const int BUFFERSIZE = 128 * 1024;

    #region object cleanups

    /// <summary>
    /// Releases the COM reference of an ADO object; an ADO object that is a managed one holds none.
    /// </summary>
    private static void ReleaseComObject(object adoObject)
    {
      if (Marshal.IsComObject(adoObject))
      {
        Marshal.ReleaseComObject(adoObject);
      }
    }

    /// <summary>
    /// Errors from Close are swallowed, so the object is still released and the caller's variable
    /// is still nulled. A State of 0 means the stream is already closed, so Close is skipped.
    /// CloseRecord and CloseRecordSet follow the same steps.
    /// </summary>
    internal static void CloseStream(ref ADODB.Stream stream, bool releaseToPool)
    {
      if (null != stream)
      {
        if (0 != stream.State)
        {
          try
          {
            stream.Close();
          }
          catch (Exception)
          {;}
        }

        if (releaseToPool)
        {
          // After this the object belongs to the pool again and the caller must not touch it; the
          // ref null below enforces that for the caller's variable.
          ADOObjectPool.Current.ReleaseStreamObject(stream);
        }
        else
        {
          ReleaseComObject(stream);
        }

        stream = null;
      }
    }

    internal static void CloseRecord(ref ADODB.Record record, bool releaseToPool)
    {
      if (null != record)
      {
        if (0 != record.State)
        {
          try
          {
            record.Close();
          }
          catch (Exception)
          {;}
        }

        if (releaseToPool)
        {
          ADOObjectPool.Current.ReleaseRecordObject(record);
        }
        else
        {
          ReleaseComObject(record);
        }

        record = null;
      }
    }

    internal static void CloseRecordSet(ref ADODB.Recordset recordSet, bool releaseToPool)
    {
      if (null != recordSet)
      {
        if (0 != recordSet.State)
        {
          try
          {
            recordSet.Close();
          }
          catch (Exception)
          {;}
        }

        if (releaseToPool)
        {
          ADOObjectPool.Current.ReleaseRecordSetObject(recordSet);
        }
        else
        {
          ReleaseComObject(recordSet);
        }

        recordSet = null;
      }
    }

    /// <summary>
    /// A connection that is connecting or executing is cancelled before it is closed. Any other
    /// state skips straight to release. If anything throws, the connection is not handed to the
    /// pool. Its COM reference is released instead. The finally block nulls the variable on every
    /// path, including the early return.
    /// </summary>
    internal static void CloseConnection(ref ADODB.Connection connect, bool releaseToPool)
    {
      try
      {
        if (null == connect)
        {
          return;
        }

        switch (connect.State)
        {
          case ((int)ObjectStateEnum.adStateOpen):
          {
            connect.Close();
            break;
          }
          case ((int)ObjectStateEnum.adStateConnecting):
          case ((int)ObjectStateEnum.adStateExecuting):
          {
            connect.Cancel();
            connect.Close();
            break;
          }
        }

        if (releaseToPool)
        {
          ADOObjectPool.Current.ReleaseConnectionObject(connect);
        }
        else
        {
          ReleaseComObject(connect);
        }
      }
      catch (Exception)
      {
        if (null != connect)
        {
          ReleaseComObject(connect);
        }
      }
      finally
      {
        connect = null;
      }
    }

    #endregion

    #region object loads

    /// <summary>
    /// Opens a pooled connection on the full path with the ExOLEDB provider, then a read-only
    /// record at the same path, and parses it. The finally block runs after the content has been
    /// read into the result, so closing the record and connection does not affect the returned
    /// mail. Any exception yields null.
    /// </summary>
    internal static IMail LoadMailFromADODBRecord(string fullpath)
    {
      ADODB.Connection connect = null;
      ADODB.Record     record  = null;

      try
      {
        connect = ADOObjectPool.Current.GetConnectionObject();
        connect.Provider = "ExOLEDB.DataSource";
        connect.Open(fullpath, string.Empty, string.Empty, -1);

        record = ADOObjectPool.Current.GetRecordObject();
        // In ADO, -1 is adFailIfNotExists for the create options and adOpenRecordUnspecified for
        // the open options; for the connection's Open it is adOptionUnspecified.
        unchecked
        {
          record.Open(
            fullpath,
            connect,
            ConnectModeEnum.adModeRead,
            (RecordCreateOptionsEnum)(-1),
            (RecordOpenOptionsEnum)(-1),
            string.Empty,
            string.Empty);
        }

        return LoadMailFromADODBRecord(record);
      }
      catch (Exception)
      {;}
      finally
      {
        CloseRecord(ref record, true);
        CloseConnection(ref connect, true);
      }

      return null;
    }

    /// <summary>
    /// Tries two paths. First it opens a pooled stream on the record, reads it as a COM IStream,
    /// and appends until Size bytes are consumed. If that throws, it saves the message to a
    /// temporary file and builds the buffer from the file. It returns null only when both paths
    /// fail.
    /// </summary>
    internal static IASCIIStringBuffer LoadASCIIStringBufferFromADODBRecord(ADODB.Record record)
    {
      ADODB.Stream         stream          = null;
      IStream              managedStream   = null;
      ASCIIStringBuffer    stringBuffer    = null;
      int                  numberOfBytes;
      int                  numberOfBytesRead;

      try
      {
        stream = ADOObjectPool.Current.GetStreamObject();
        stream.Open(record,
                    ConnectModeEnum.adModeRead,
                    StreamOpenOptionsEnum.adOpenStreamFromRecord,
                    string.Empty,
                    string.Empty);

        stream.Position  = 0;
        // If the underlying COM object does not expose IStream, this cast throws, and control
        // moves to the temporary-file path.
        managedStream    = (IStream)stream;
        numberOfBytes    = stream.Size;
        // The buffer is sized to the full stream length, so the loop below fills it exactly.
        stringBuffer     = new ASCIIStringBuffer(numberOfBytes);

        do
        {
          // Append may return fewer bytes than asked. For example, with 100000 bytes, a first read
          // of 60000 leaves 40000 to request on the next pass. The loop ends only when the count
          // reaches exactly zero.
          stringBuffer.Append(managedStream, numberOfBytes, out numberOfBytesRead);
          numberOfBytes -= numberOfBytesRead;
        }
        while(0 != numberOfBytes);

        managedStream = null;
        return stringBuffer;
      }
      catch(Exception)
      {
        managedStream = null;
        if (null != stringBuffer)
        {
          stringBuffer.Dispose();
          stringBuffer = null;
        }
      }
      finally
      {
        if (null != managedStream)
        {
          ReleaseComObject(managedStream);
          managedStream = null;
        }

        CloseStream(ref stream, true);
      }

      // le fallback
      string tempFilename = Path.Combine(EnvironmentEx.GetPlatformTemporaryDirectory(), Path.GetRandomFileName());
      FileStream fs       = null;
      FileInfo   tempFile;

      try
      {
        if (SaveMessage(record, tempFilename))
        {
          tempFile = new FileInfo(tempFilename);
          if (tempFile.Exists)
          {
            fs = tempFile.OpenRead();
            stringBuffer = new ASCIIStringBuffer(fs, Convert.ToInt32(tempFile.Length));
            return stringBuffer;
          }
        }
      }
      catch(Exception)
      {
        if (null != stringBuffer)
        {
          stringBuffer.Dispose();
          stringBuffer = null;
        }
      }
      finally
      {
        if (null != fs)
        {
          fs.Close();
          fs.Dispose();
          fs = null;
        }

        if (!string.IsNullOrEmpty(tempFilename))
        {
          // The temporary file is deleted whether or not reading it succeeded.
          FileHelper.FileDelete(tempFilename);
        }
      }

      return null;
    }

    /// <summary>
    /// A null buffer from the loader is passed through as a null mail; otherwise the buffer is
    /// wrapped in an ExchMail.
    /// </summary>
    internal static ExchMail LoadMailFromADODBRecord(ADODB.Record record)
    {
      IASCIIStringBuffer stringBuffer = LoadASCIIStringBufferFromADODBRecord(record);
      if (null == stringBuffer)
      {
        return null;
      }

      return new ExchMail(stringBuffer);
    }

    #endregion

    #region object saves


    /// <summary>
    /// Uses a new, unpooled ADODB.Stream, so CloseStream is told not to return it to the pool. The
    /// message is always written in binary mode with doObscurificate set. Any exception turns into
    /// false.
    /// </summary>
    internal static bool SaveMessage(ADODB.Record record, string filename)
    {
      bool            success  = true;
      ADODB.Stream    stream   = null;

      try
      {
        stream = new ADODB.Stream();

        stream.Open(
          record,
          ConnectModeEnum.adModeRead,
          StreamOpenOptionsEnum.adOpenStreamFromRecord,
          string.Empty,
          string.Empty);

        long messageSize;
        success = SaveMessage(stream, filename, out messageSize, StreamTypeEnum.adTypeBinary, true);
      }
      catch (Exception)
      {
        success = false;
      }
      finally
      {
        CloseStream(ref stream, false);
      }

      return success;
    }

    /// <summary>
    /// Rewinds the stream and sets its Type, plus the ascii charset for text, before any read.
    /// messageSize is set only in the doObscurificate branch, so a successful SaveToFile still
    /// reports -1. On failure the file at that path is deleted and false is returned.
    /// </summary>
    internal static  bool SaveMessage(ADODB.Stream stream, string filename, out long messageSize, StreamTypeEnum streamType, bool doObscurificate)
    {
      bool success = true;

      messageSize = -1;

      try
      {
        stream.Position = 0;
        stream.Type     = streamType;
        if (streamType == StreamTypeEnum.adTypeText)
        {
          stream.Charset = "ascii";
        }

        if (doObscurificate)
        {
          using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, BUFFERSIZE))
          {
            messageSize = stream.Size;
            int numBytes = (int)messageSize;
            byte[] buffer = null;

            // Preallocates the file to the stream's reported size before the blocks are written.
            fs.SetLength(numBytes);
            // Reads in BLOCKSIZE chunks. For example, 150000 bytes are read as 65536, 65536 and
            // 18928, which brings numBytes to zero. An empty read ends the loop early.
            while (numBytes > 0)
            {
              if (streamType == StreamTypeEnum.adTypeText)
              {
                string textBuffer = stream.ReadText(BLOCKSIZE);
                if (!string.IsNullOrEmpty(textBuffer))
                {
                  // Text blocks are re-encoded as UTF-8, so the count subtracted below is the
                  // encoded byte length, not the character count.
                  buffer = Encoding.UTF8.GetBytes(textBuffer);
                }
                else
                {
                  buffer = null;
                }
              }
              else
              {
                buffer = (byte[])stream.Read(BLOCKSIZE);
              }

              if ((null == buffer) || (buffer.Length == 0))
              {
                break;
              }

              Obfuscator.Obfuscate(buffer);
              fs.Write(buffer, 0, buffer.Length);
              numBytes -= buffer.Length;
            }

            fs.Flush();
            fs.Close();
          }
        }
        else
        {
          // adSaveCreateNotExist makes ADO raise an error instead of overwriting an existing file;
          // that error lands in the catch below.
          stream.SaveToFile(filename, SaveOptionsEnum.adSaveCreateNotExist);
        }
      }
      catch
      {
        FileHelper.FileDelete(filename);
        messageSize = -1;
        success = false;
      }

      return success;
    }

    /// <summary>
    /// The mail's full byte form from GetMailBytes replaces the record's content.
    /// </summary>
    internal static void SaveByteArrayToADODBRecord(ADODB.Record record, IMail mail)
    {
      SaveByteArrayToADODBRecord(record, mail.GetMailBytes());
    }

    internal static void SaveByteArrayToADODBRecord(ADODB.Record record, byte[] newContent)
    {
      SaveByteArrayToADODBRecord(record, newContent, 0, newContent.Length);
    }

    /// <summary>
    /// Opens a pooled stream on the record for writing. The stream goes back to the pool even if
    /// the write throws. Exceptions are not caught here and reach the caller.
    /// </summary>
    internal static void SaveByteArrayToADODBRecord(ADODB.Record record, byte[] newContent, int offset, int length)
    {
      ADODB.Stream stream = null;
      try
      {
        stream = ADOObjectPool.Current.GetStreamObject();
        // Open the stream interface to the record in adModeWrite mode
        stream.Open(record,
                    ConnectModeEnum.adModeWrite,
                    StreamOpenOptionsEnum.adOpenStreamFromRecord,
                    string.Empty,
                    string.Empty);

        SaveByteArrayToADODBStream(stream, newContent, offset, length);
      }
      finally
      {
        CloseStream(ref stream, true);
      }
    }

    internal static void SaveByteArrayToADODBStream(ADODB.Stream stream, byte[] newContent)
    {
      SaveByteArrayToADODBStream(stream, newContent, 0, newContent.Length);
    }

    /// <summary>
    /// The stream must already be open for writing. The bytes are decoded with Encoding.ASCII, so
    /// any byte above 0x7F becomes '?' in the text that is written.
    /// </summary>
    internal static void SaveByteArrayToADODBStream(ADODB.Stream stream, byte[] newContent, int offset, int length)
    {
      // Message Data is normally stored in the Record object as a stream in a field called RFC822.
      // Don't attempt to set MAPIMsgStoreClass.PR_MSG_BODY_UNICODE

      // Set the stream position to the start (0) so we can overwrite the existing contents
      stream.Position = 0;
      // Calling SetEOS truncates the remainder of the file
      stream.SetEOS();
      // The contents of the data stream will be overwritten
      stream.Charset = "ascii";

      // Write the message to the stream so it is saved on the RFC Field in the store
      stream.WriteText(Encoding.ASCII.GetString(newContent, offset, length), StreamWriteEnum.adWriteChar);

      // Flush the contents of the ADO Stream object
      stream.Flush();
    }

    #endregion

    #region helper functions

    /// <summary>
    /// Returns null when GetObject yields null; otherwise returns the value's ToString form.
    /// </summary>
    internal static string GetString(ADODB.Fields fields, string name)
    {
      object value = GetObject(fields, name);
      if (null != value)
      {
        return value.ToString();
      }
      return null;
    }

    internal static void SetString(ADODB.Fields fields, string name, string value)
    {
      SetObject<string>(fields, name, value);
    }

    /// <summary>
    /// Returns the field's Value as is, or null when the indexer yields no field.
    /// </summary>
    internal static object GetObject(ADODB.Fields fields, string name)
    {
      ADODB.Field field = fields[name];
      if (null != field)
      {
        return field.Value;
      }
      return null;
    }

    /// <summary>
    /// Turns a binary field into lowercase hex with two digits per byte. For example, bytes 0x0A
    /// and 0xFF give "0aff". A missing field or a non-byte[] value gives null.
    /// </summary>
    internal static string GetEntryID(ADODB.Fields fields, string name)
    {
      byte[] value = GetObject(fields, name) as byte[];
      if (null != value)
      {
        int        len = value.Length;
        StringBuilder builder = new StringBuilder(len << 1);
        for(int i=0; i != len; ++i)
        {
          builder.Append(value[i].ToString("x2"));
        }
        return builder.ToString();
      }
      return null;
    }

    /// <summary>
    /// A null value counts as false. Other values go through Convert.ToBoolean, which throws for
    /// values it cannot convert.
    /// </summary>
    internal static bool GetBoolean(ADODB.Fields fields, string name)
    {
      object value = GetObject(fields, name);
      return (null != value) && Convert.ToBoolean(value);
    }

    internal static void SetBoolean(ADODB.Fields fields, string name, bool value)
    {
      SetObject<bool>(fields, name, value);
    }

    internal static void SetInt32(ADODB.Fields fields, string name, int value)
    {
      SetObject<int>(fields, name, value);
    }

    /// <summary>
    /// Does nothing when the indexer yields no field. It does not call Update; the caller must call
    /// fields.Update to save the change.
    /// </summary>
    internal static void SetObject<T>(ADODB.Fields fields, string name, T value)
    {
      ADODB.Field field = fields[name];
      if (null != field)
      {
        field.Value = value;
      }
    }

    #endregion

    #region various header updates

    /// <summary>
    /// Like the other record overloads, this ends by calling fields.Update, which saves all header
    /// changes in one step.
    /// </summary>
    internal static void SetHeadersOnADODBRecord(ADODB.Record record, ISimpleMailHeader header)
    {
      SetHeadersOnADODBRecord(record, new ISimpleMailHeader[] {header});
    }

    internal static void SetHeadersOnADODBRecord(ADODB.Fields fields, ISimpleMailHeader header)
    {
      SetHeadersOnADODBRecord(fields, new ISimpleMailHeader[] {header});
      fields.Update();
    }

    internal static void SetHeadersOnADODBRecord<THEADER>(ADODB.Record record, IEnumerable<THEADER> headers) where THEADER : ISimpleMailHeader
    {
      ADODB.Fields fields = record.Fields;
      SetHeadersOnADODBRecord(fields, headers);
      fields.Update();
    }

    /// <summary>
    /// Neither this overload nor the enumerator overload below calls Update.
    /// </summary>
    internal static void SetHeadersOnADODBRecord<THEADER>(ADODB.Fields fields, IEnumerable<THEADER> headers) where THEADER : ISimpleMailHeader
    {
      SetHeadersOnADODBRecord(fields, headers.GetEnumerator());
    }

    /// <summary>
    /// Each header sets two fields: urn:schemas:mailheader:&lt;name&gt; and the PS_INTERNET_HEADERS
    /// prefix plus the name. An MdbSubject header always uses "subject" there, whatever its Name.
    /// All headers are also collected as CRLF-joined "Name: value" lines for the transport header
    /// text.
    /// </summary>
    internal static void SetHeadersOnADODBRecord<THEADER>(ADODB.Fields fields, IEnumerator<THEADER> headers) where THEADER : ISimpleMailHeader
    {
      StringBuilder hs = new StringBuilder(512);

      while(headers.MoveNext())
      {
        ISimpleMailHeader header = headers.Current;

        if (header.MailHeaderType == MailHeaderTypeEnum.MdbSubject)
        {
          SetString(fields, "urn:schemas:mailheader:subject", MailStrategy.EncodeHeaderValue(header.Value));
          SetString(fields, ExOleDbMapiPropertyDefinitions.PS_INTERNET_HEADERS + "subject", MailStrategy.EncodeHeaderValue(header.Value));
        }
        else
        {
          SetString(fields, "urn:schemas:mailheader:" + header.Name, MailStrategy.EncodeHeaderValue(header.Value));
          SetString(fields, ExOleDbMapiPropertyDefinitions.PS_INTERNET_HEADERS + header.Name, MailStrategy.EncodeHeaderValue(header.Value));
        }

        hs.AppendFormat("{0}{1}: {2}", (hs.Length == 0) ? string.Empty : "\r\n", header.Name, MailStrategy.EncodeHeaderValue(header.Value));
      }

      // update the \r\n\r\n terminated transport header string
      if (0 != hs.Length)
      {
        // The transport header text is changed only when the fields yield this property.
        ADODB.Field transportHeaders = fields[ExOleDbMapiPropertyDefinitions.PropTransportHeadersW];

        // set transport headers only on entire queries
        if (null != transportHeaders)
        {
          string originalHeaders = (null == transportHeaders.Value)
                                 ? string.Empty
                                 : transportHeaders.Value.ToString();

          StringBuilder builder = new StringBuilder(2048);
          StringBuilder current = new StringBuilder(256);
          int pos               = 0;
          int len               = originalHeaders.Length;
          bool isSearchingEOM   = true;
          bool isPrevLineEOL    = false;

          // Copies the original header lines into builder, each ending in CRLF, until two line
          // ends meet, which marks the blank line. pos is then just past that blank line. For
          // example, "A: 1\r\nB: 2\r\n\r\nbody", if IsEndOfLineMarker matches '\r', gives "A:
          // 1\r\nB: 2\r\n" with pos at "body".
          while(isSearchingEOM && (len != pos))
          {
            if(MailStrategy.IsEndOfLineMarker(originalHeaders[pos]))
            {
              ++pos;

              if (len != pos)
              {
                // A CR followed by LF, or an LF followed by CR, is consumed as one line end. A
                // repeated "\r\r" counts as two line ends, that is, a blank line.
                if  (((originalHeaders[pos] == '\r') && (originalHeaders[pos - 1] != '\r')) ||
                    ((originalHeaders[pos] == '\n') && (originalHeaders[pos - 1] != '\n')))
                {
                  ++pos;
                }
              }

              if (isPrevLineEOL)
              {
                // we reached then end of headers
                isSearchingEOM = false;
              }
              else
              {
                string currentHeader = current.ToString();
                builder.Append(currentHeader);
                builder.Append("\r\n");
                current.Length = 0;
                isPrevLineEOL = true;
              }
            }
            else
            {
              current.Append(originalHeaders[pos]);
              isPrevLineEOL = false;
              ++pos;
            }
          } // while

          // New headers go after the existing ones, and any earlier header with the same name
          // stays. If no blank line was found, pos equals len and the tail is empty, so the result
          // is all the original lines followed by the new headers and CRLFCRLF.
          transportHeaders.Value = builder.ToString() + hs.ToString() + "\r\n\r\n" + originalHeaders.Substring(pos);
        }
      }
    }

    #endregion
  }
}
