using System;
using System.Drawing;
using System.Windows.Forms;
using PellaLor.Common.Data;
using PellaLor.Common.Windows.Controls;

namespace PellaLor.Common.Windows.Applications.DatabaseConversion
{
    /// <summary>
    /// One database type in the list of the database conversion: its name, its description, whether it is the one
    /// to use, and the buttons that configure it and choose it.
    /// </summary>
    public class DatabaseItemView : UserControl
    {
        /// <summary>
        /// Handles a button of a database type.
        /// </summary>
        public delegate void DatabaseButtonEventHandler(DatabaseTypeEnum databaseType);

        /// <summary>
        /// Raised when the Configure button is pressed.
        /// </summary>
        public event DatabaseButtonEventHandler ConfigureDatabaseClicked;

        /// <summary>
        /// Raised when the "Use this database" button is pressed.
        /// </summary>
        public event DatabaseButtonEventHandler UseThisDatabaseClicked;

        private readonly DatabaseTypeEnum _databaseType;
        private readonly string _databaseTypeName;
        private readonly string _databaseTypeDescription;
        private readonly Label _lblName = new Label();
        private readonly Label _lblDescription = new Label();
        private readonly GlassButton _btnConfigure = new GlassButton();
        private readonly GlassButton _btnUse = new GlassButton();
        private bool _currentDatabaseType;

        public DatabaseItemView(DatabaseTypeEnum databaseType, string databaseTypeName, string databaseTypeDescription, bool currentDatabaseType)
        {
            _databaseType = databaseType;
            _databaseTypeName = databaseTypeName;
            _databaseTypeDescription = databaseTypeDescription;

            this.Size = new Size(560, 96);
            _lblName.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold);
            _lblName.Location = new Point(8, 6);
            _lblName.Size = new Size(540, 18);
            _lblDescription.Location = new Point(8, 26);
            _lblDescription.Size = new Size(540, 40);
            _lblDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _lblDescription.Text = databaseTypeDescription;
            _btnConfigure.Text = "Configure";
            _btnConfigure.Location = new Point(8, 68);
            _btnConfigure.Size = new Size(110, 23);
            _btnConfigure.Click += delegate { if (this.ConfigureDatabaseClicked != null) this.ConfigureDatabaseClicked(_databaseType); };
            _btnUse.Text = "Use this database";
            _btnUse.Location = new Point(126, 68);
            _btnUse.Size = new Size(130, 23);
            _btnUse.Click += delegate { if (this.UseThisDatabaseClicked != null) this.UseThisDatabaseClicked(_databaseType); };
            this.Controls.Add(_lblName);
            this.Controls.Add(_lblDescription);
            this.Controls.Add(_btnConfigure);
            this.Controls.Add(_btnUse);

            this.CurrentDatabaseType = currentDatabaseType;
        }

        public DatabaseTypeEnum DatabaseType
        {
            get { return _databaseType; }
        }

        public string DatabaseTypeName
        {
            get { return _databaseTypeName; }
        }

        public string DatabaseTypeDescription
        {
            get { return _databaseTypeDescription; }
        }

        /// <summary>
        /// Gets or sets whether this is the database type to use.
        /// </summary>
        public bool CurrentDatabaseType
        {
            get { return _currentDatabaseType; }
            set
            {
                _currentDatabaseType = value;
                _lblName.Text = _databaseTypeName + (value ? " (current database)" : String.Empty);
                _btnUse.Enabled = !value;
                this.BackColor = value ? Color.Honeydew : SystemColors.Control;
            }
        }
    }
}
