/*
 * Keeps one log file's view as a text box that fills its container, shows multiple lines and
 * scrolls vertically, and refreshes that text box from the file on request. UpdateRTB opens the
 * file for shared reading. When the file's length differs from the length seen on the previous
 * call, it loads at most the file's last 64 KB into the text box, decoded as UTF-8. The last-seen
 * length and hash are kept between calls, so each instance belongs to one file and is meant to be
 * refreshed again and again.
 */
namespace PellaLor.Common.Windows.Applications.LogViewer.PageManager
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;

    internal sealed class PageData
    {
        #region CONSTRUCTOR

        private static readonly Encoding _encoding = new UTF8Encoding();

        private readonly string _filePath = String.Empty;
        private readonly TextBox _textBox;
        private readonly byte[] _buffer = new byte[65536]; // 64 k
        private byte[] _lastMD5 = null;
        /// <summary>
        /// Starts at long.MinValue, which no file length can equal, so the first refresh always
        /// loads the text.
        /// </summary>
        private long _lastFileLength = long.MinValue;

        public PageData(string filePath)
        {
            _filePath = filePath;
            _textBox = new TextBox();
            _textBox.Dock = DockStyle.Fill;
            _textBox.Multiline = true;
            _textBox.ScrollBars = ScrollBars.Vertical;
        }

        #endregion CONSTRUCTOR

        #region PROPERTIES

        public string FilePath
        {
            get { return _filePath; }
        }

        public TextBox TextBox
        {
            get { return _textBox; }
        }

        #endregion PROPERTIES

        #region METHODS

        public void UpdateRTB()
        {
            FileStream fs = null;
            try
            {
                // FileShare.ReadWrite lets the log be read while another process still has it open
                // for writing; if opening or reading fails, the text box keeps its previous text.
                fs = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 4096);
                bool contentChanged = false;
                long fileLength = fs.Length;

                if (_lastFileLength != fileLength)
                {
                    contentChanged = true;
                    _lastFileLength = fileLength;
                }
                else
                {
                    byte[] md5 = new MD5CryptoServiceProvider().ComputeHash(fs);
                    if (_lastMD5 == null ||
                        PellaLor.Common.Functions.ByteArrayCompare(_lastMD5, md5) == false)
                    {
                        _lastMD5 = md5;
                    }
                }

                if (contentChanged == true)
                {
                    // Reads only the tail: a 100000-byte file gives offset 100000 - 65536 = 34464,
                    // so its last 65536 bytes are read; a 1000-byte file gives a negative offset,
                    // which is clamped to 0, and all 1000 bytes are read.
                    long offset = 0;
                    if (fileLength != 0)
                    {
                        offset = fileLength - _buffer.Length;
                    }

                    if (offset < 0)
                    {
                        offset = 0;
                    }

                    fs.Seek(offset, SeekOrigin.Begin);
                    int bytesRead = fs.Read(_buffer, 0, _buffer.Length);

                    _textBox.Text = _encoding.GetString(_buffer, 0, bytesRead);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (fs != null)
                {
                    fs.Dispose();
                    fs = null;
                }
            }
        }

        #endregion METHODS
    }
}
