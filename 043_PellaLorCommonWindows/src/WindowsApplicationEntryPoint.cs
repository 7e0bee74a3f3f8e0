/*
 * Base form for Windows applications that also acts as their IApplicationEntryPoint. The
 * constructor chain stores the name, type and splash settings, then calls the virtual
 * InitializeLanguageResources, so derived classes can build their controls before their own
 * constructor bodies run. Execute enables visual styles, can show a splash screen for this form,
 * and runs the message loop on the form itself. Dispose tears down shared singletons and the task
 * timer only for a started application.
 */
using System.Windows.Forms;
using PellaLor.Common.Windows.Controls;
using PellaLor.Common.Threading;
using PellaLor.Common.Datatypes;

namespace PellaLor.Common.Windows
{
    public class WindowsApplicationEntryPoint : Form, IApplicationEntryPoint
    {
        private readonly string _applicationName;
        private bool _started;
        private readonly ApplicationTypeEnum _applicationType;
        private bool _showSplashScreen;
        /// <summary>
        /// Language used for text lookups until a caller sets LanguageID.
        /// </summary>
        private int _languageID = 2057;
        /// <summary>
        /// Overwritten by the four-argument constructor; the shorter constructors pass 2000 through
        /// the chain.
        /// </summary>
        private readonly int _millisecondsToShowSplashScreen = 2000;

        /// <summary>
        /// Being private, this constructor forces derived classes to go through the constructors
        /// that take a name and type.
        /// </summary>
        private WindowsApplicationEntryPoint()
        {

        }

        protected WindowsApplicationEntryPoint(string applicationName, ApplicationTypeEnum applicationType) : this(applicationName, applicationType, false)
        {

        }

        protected WindowsApplicationEntryPoint(string applicationName, ApplicationTypeEnum applicationType, bool showSplashScreen) : this(applicationName, applicationType, showSplashScreen, 2000)
        {

        }

        protected WindowsApplicationEntryPoint(string applicationName, ApplicationTypeEnum applicationType, bool showSplashScreen, int millisecondsToShowSplashScreen)
        {
            _applicationName = applicationName;
            _applicationType = applicationType;

            _showSplashScreen = showSplashScreen;
            _millisecondsToShowSplashScreen = millisecondsToShowSplashScreen;

            // This is a virtual call from a constructor. An override runs after the derived
            // class's field initializers but before its constructor body.
            InitializeLanguageResources();
        }

        protected virtual string GetApplicationName()
        {
            return _applicationName;
        }

		protected virtual void InitializeLanguageResources()
		{

		}

		protected override void Dispose(bool disposing)
		{
			// Shared singletons and the task timer are released only on explicit disposal of a
			// form whose Started flag is true.
			if (disposing && this.Started)
			{
				SingletonDisposer.Current.Dispose();

				if (TaskTimer.Current != null)
				{
					TaskTimer.Current.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		public bool ShowSplashScreen
        {
            get
            {
                return _showSplashScreen;
            }
            set
            {
                _showSplashScreen = value;
            }
        }

        public ApplicationTypeEnum ApplicationType
        {
            get
            {
                return _applicationType;
            }
        }

        public int LanguageID
        {
            get
            {
                return _languageID;
            }
            set
            {
                _languageID = value;
            }
        }

        #region IApplicationEntryPoint Members

        public virtual string ApplicationName
        {
            get
            {
                return GetApplicationName();
            }
        }

        public virtual int Execute(string[] args)
        {
            Application.EnableVisualStyles();
            Application.DoEvents();

            try
            {
                // The splash screen is handed this form and shown for the configured number of
                // milliseconds before the message loop starts.
                if (this.ShowSplashScreen)
                {
                    SplashscreenForm.ShowSplashScreen(_millisecondsToShowSplashScreen, this);
                }

                Application.Run(this);
            }
            finally
            {
                // The splash screen is closed in finally even if Run throws. The flag is read
                // again, so changing ShowSplashScreen in the meantime affects this step.
                if (this.ShowSplashScreen)
                {
                    SplashscreenForm.CloseForm();
                }
            }

            // Returns 0 however the form ended.
            return 0;
        }

        /// <summary>
        /// Within this class, only Dispose reads this flag.
        /// </summary>
        public bool Started
        {
            get
            {
                return _started;
            }
            set
            {
                _started = value;
            }
        }

        #endregion
    }
}
