/*
 * Allows only one instance to run: a named mutex is created, and if that name already existed a
 * message is shown instead of opening the main form.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace DRouter
{
    static class Program
    {
        /// <summary>
        /// Set through the Mutex constructor's out parameter, and forced to true when the
        /// constructor throws, so the program still starts.
        /// </summary>
        public static bool mutexCreated;
        public static Mutex mutex;
        public static string mutexString = "drMutex";
        public static string mutexAlreadyRunning = "Download Router is already running.\n\nPlease check the program is minimized or running in other user account.";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Check if program is running
            try
            {
                // Passing false leaves the mutex unowned; only whether the name already existed
                // matters here.
                mutex = new Mutex(false, mutexString, out mutexCreated);
            }
            catch (Exception)
            {
                // Mutex isn't supported in here.
                mutexCreated = true;
            }

            if (mutexCreated == true)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new DRouterForm());
            }
            else
            {
                drMisc.displayInfoMessage(mutexAlreadyRunning);
                Application.Exit();
            }
        }
    }
}
